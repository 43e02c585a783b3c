using System;
using Calvalin.BelroVex.Common.ApiDataModel.CommonApiData;
using Calvalin.BelroVex.Common.Requests;

namespace Calvalin.BelroVex.Common.Apis
{
    /// <summary>
    /// Actions shared by the other parts (ServerUrl.Common).
    /// </summary>
    public class CommonApi : ApiBase
    {
        public CommonApi(RequestExecutor executor) : base(executor, ServerUrl.Common)
        {
        }

        /// <summary>
        /// Finishes the operation that asked for a code-card codeword.
        /// </summary>
        public void SendCardcode(string sid, string cardCode, string operationId, Action<SendCardCodeResponse> callback)
        {
            Post("send_cardcode", callback, ("sid", sid), ("cardCode", cardCode), ("operationId", operationId));
        }
    }
}
