/*
 * Response confirming an e-voucher activation: its amount, currency and activation identifier.
 */
using Calvalin.BelroVex.Common.Enums;

namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    public class EvoucherActivation : ApiResponse
    {
        public decimal Amount { get; set; }
        public AccountCurrency Currency { get; set; }
        public string EvoucherActivationId { get; set; }
    }
}
