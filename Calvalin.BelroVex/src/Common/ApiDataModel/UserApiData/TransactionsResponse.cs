using System.Collections.Generic;

namespace Calvalin.BelroVex.Common.ApiDataModel.UserApiData
{
    /// <summary>
    /// One page of the transaction history, newest first.
    /// </summary>
    public class TransactionsResponse : ApiResponse
    {
        public List<Transaction> Transactions { get; set; }
    }
}
