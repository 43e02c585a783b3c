using System.Collections.Generic;
using Calvalin.BelroVex.Common.Enums;

namespace Calvalin.BelroVex.Common.ApiDataModel.UserApiData
{
    /// <summary>
    /// The whole cached history handed to the screen; IsItAll tells that no older page is left.
    /// </summary>
    public class TransactionListWrapper : ApiResponse
    {
        public TransactionListWrapper(ResponseStatus status, string errorMessage, List<Transaction> transactions, bool isItAll)
        {
            Status = status;
            ErrorMessage = errorMessage;
            Transactions = transactions;
            IsItAll = isItAll;
        }

        public List<Transaction> Transactions { get; private set; }
        public bool IsItAll { get; private set; }
    }
}
