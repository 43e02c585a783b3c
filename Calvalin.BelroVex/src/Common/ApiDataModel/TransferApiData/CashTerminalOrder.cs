/*
 * Response carrying a cash terminal Order, plus a shared date format pattern with a time-zone
 * offset.
 */
namespace Calvalin.BelroVex.Common.ApiDataModel.TransferApiData
{
    public class CashTerminalOrder : ApiResponse
    {
        private const string DateFormat = "yyyy/MM/dd HH:mm zzz";

        public static string GetDateFormat()
        {
            return DateFormat;
        }

        public Order Order { get; set; }
    }
}
