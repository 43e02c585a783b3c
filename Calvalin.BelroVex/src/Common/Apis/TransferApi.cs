/*
 * Client for the transfer endpoint. Most calls post a named action with the session id and their
 * own fields; the two bank-wire first steps instead send every public property of their request
 * object through Fields. Bank wires take two calls: the first sends the form and returns the fee
 * and exchangers, and the second sends the chosen exchangers' ids with a nullable secondary.
 * E-voucher deposit also takes two calls, activation and then crediting.
 */
using System;
using System.Linq;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.CommonApiData;
using Calvalin.BelroVex.Common.ApiDataModel.TransferApiData;
using Calvalin.BelroVex.Common.Requests;

namespace Calvalin.BelroVex.Common.Apis
{
    /// <summary>
    /// Deposits and withdrawals: cash terminals, e-vouchers, bank wires (ServerUrl.Transfer).
    /// </summary>
    public class TransferApi : ApiBase
    {
        public TransferApi(RequestExecutor executor) : base(executor, ServerUrl.Transfer)
        {
        }

        public void GetCertifiedPartners(string sid, Action<PartnerList> callback)
        {
            Post("get_certified_partners", callback, ("sid", sid));
        }

        public void DepositCashterminalOrder(string sid, string toAccount, decimal amount, string mobilePhone, Action<CashTerminalOrder> callback)
        {
            Post("deposit_cashterminal_order", callback, ("sid", sid), ("toAccount", toAccount), ("amount", amount), ("mobilePhone", mobilePhone));
        }

        public void WithdrawEVoucher(string sid, string fromAccount, decimal amount, Action<WithdrawedEVoucher> callback)
        {
            Post("withdraw_evoucher", callback, ("sid", sid), ("fromAccount", fromAccount), ("amount", amount));
        }

        public void GetEVoucherList(string sid, Action<OrderedEVouchers> callback)
        {
            Post("get_evoucher_list", callback, ("sid", sid));
        }

        public void DepositEvoucher(string sid, string evoucherNumber, string activationCode, Action<EvoucherActivation> callback)
        {
            Post("deposit_evoucher", callback, ("sid", sid), ("evoucherNumber", evoucherNumber), ("activationCode", activationCode));
        }

        /// <summary>
        /// Credits the e-voucher the last DepositEvoucher activated to account.
        /// </summary>
        public void DepositEvoucher2(string sid, string account, Action<ApiResponse> callback)
        {
            Post("deposit_evoucher2", callback, ("sid", sid), ("account", account));
        }

        public void DepositBankwire(string sid, DepositBankwireData data, Action<PreDepositBankwire> callback)
        {
            Post("deposit_bankwire", callback, Fields(sid, data));
        }

        public void DepositBankwire2(string sid, long primaryId, long? secondaryId, Action<ApiResponse> callback)
        {
            // A null secondaryId is sent when no secondary exchanger was chosen.
            Post("deposit_bankwire2", callback, ("sid", sid), ("primaryId", primaryId), ("secondaryId", secondaryId));
        }

        public void WithdrawBankwire(string sid, WithdrawBankwireData data, Action<PreWithdrawBankwireResponse> callback)
        {
            Post("withdraw_bankwire", callback, Fields(sid, data));
        }

        public void WithdrawBankwire2(string sid, long primaryId, long? secondaryId, Action<WithdrawBankwireResponse> callback)
        {
            Post("withdraw_bankwire2", callback, ("sid", sid), ("primaryId", primaryId), ("secondaryId", secondaryId));
        }

        /// <summary>
        /// The form's properties by name, a country by its code.
        /// </summary>
        private static (string Name, object Value)[] Fields(string sid, BankwireData data)
        {
            // Reflection reads every public property of the runtime type, so a subclass's own
            // fields, such as BankName, Swift and BankAccount on WithdrawBankwireData, are sent
            // without any change here. A Country is replaced by its CountryCode, while a null
            // country fails the pattern and is sent as null. The session id is put in front under
            // "sid".
            return data.GetType().GetProperties()
                .Select(p => (p.Name, p.GetValue(data) is Country country ? country.CountryCode : p.GetValue(data)))
                .Prepend(("sid", (object)sid)).ToArray();
        }
    }
}
