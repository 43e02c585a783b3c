/*
 * Client for the payment endpoint: every call posts a named action with the session id first and
 * then its own named fields, and the callback's type is the answer expected. Payees are listed and
 * added, the fee for an amount in a currency is requested, and a payment goes from one account to
 * another with a description.
 */
using System;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.PaymentApiData;
using Calvalin.BelroVex.Common.Enums;
using Calvalin.BelroVex.Common.Requests;

namespace Calvalin.BelroVex.Common.Apis
{
    /// <summary>
    /// Payments and payees (ServerUrl.Payment).
    /// </summary>
    public class PaymentApi : ApiBase
    {
        public PaymentApi(RequestExecutor executor) : base(executor, ServerUrl.Payment)
        {
        }

        public void GetPayees(string sid, Action<PayeeList> callback)
        {
            Post("get_payees", callback, ("sid", sid));
        }

        public void AddPayee(string sid, string name, string account, string email, string phoneFax, Action<ApiResponse> callback)
        {
            Post("add_payee", callback, ("sid", sid), ("name", name), ("account", account), ("email", email), ("phoneFax", phoneFax));
        }

        public void GetPaymentFee(string sid, decimal amount, AccountCurrency currency, Action<PaymentFee> callback)
        {
            // The currency is passed as the enum value, and how it is written on the wire is left
            // to Post.
            Post("get_payment_fee", callback, ("sid", sid), ("amount", amount), ("currency", currency));
        }

        public void SendPayment(string sid, string fromAccount, string toAccount, decimal amount, string description, Action<SendPaymentResponse> callback)
        {
            Post("send_payment", callback, ("sid", sid), ("fromAccount", fromAccount), ("toAccount", toAccount), ("amount", amount),
                ("description", description));
        }
    }
}
