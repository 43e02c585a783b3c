/*
 * Client for the exchange endpoint: each method posts one named action with the session id and its
 * own named fields, and the callback's argument type is the answer it expects. ProcessExchange
 * sends the rate the client saw along with the amount and the from and to values.
 */
using System;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.ExchangeApiData;
using Calvalin.BelroVex.Common.Requests;

namespace Calvalin.BelroVex.Common.Apis
{
    /// <summary>
    /// Currency exchange between the member's own accounts (ServerUrl.Exchange).
    /// </summary>
    public class ExchangeApi : ApiBase
    {
        public ExchangeApi(RequestExecutor executor) : base(executor, ServerUrl.Exchange)
        {
        }

        public void GetRates(string sid, Action<ExchangeRatesData> callback)
        {
            Post("get_rates", callback, ("sid", sid));
        }

        public void ProcessExchange(string sid, string from, string to, decimal amount, decimal rate, Action<ApiResponse> callback)
        {
            Post("process_exchange", callback, ("sid", sid), ("from", from), ("to", to), ("amount", amount), ("rate", rate));
        }
    }
}
