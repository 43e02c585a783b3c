/*
 * Response to a bank wire withdrawal: a card number code and operation id.
 */
namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    public class WithdrawBankwireResponse : ApiResponse
    {
        public int CodeCardNumber { get; set; }
        public string OperationId { get; set; }
    }
}
