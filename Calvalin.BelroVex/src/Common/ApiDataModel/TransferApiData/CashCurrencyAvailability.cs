/*
 * Response telling whether cash is available in USD, EUR and gold, one flag each.
 */
namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    public class CashCurrencyAvailability : ApiResponse
    {
        public bool UsdAvailable { get; set; }
        public bool EurAvailable { get; set; }
        public bool GoldAvailable { get; set; }
    }
}
