/*
 * Response carrying an EVoucher object in its EVOucher property.
 */
using Calvalin.BelroVex.Common.ApiDataModel.TransferApiData;

namespace Calvalin.BelroVex.Common.ApiDataModel.CommonApiData
{
    public class SendCardCodeResponse : ApiResponse
    {
        public EVoucher EVOucher { get; set; }
    }
}
