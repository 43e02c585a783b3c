/*
 * Client for the user endpoint. Login returns a LoginProcess, and ConfirmPinCodes sends the SMS
 * and e-mail codes under the session id and returns the same type. Every call except login,
 * registration, the captcha and the time takes the session id as sid. The API version given to the
 * constructor is sent with login and registration, and GetUserCaptcha and GetTime post no fields
 * at all.
 */
using System;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.BelroVex.Common.Enums;
using Calvalin.BelroVex.Common.Requests;

namespace Calvalin.BelroVex.Common.Apis
{
    /// <summary>
    /// Member, session and account actions (ServerUrl.User); login and sign-up send the API version.
    /// </summary>
    public class UserApi : ApiBase
    {
        /// <summary>
        /// Fixed at construction and sent as apiVersion with every Login and Register.
        /// </summary>
        private readonly string _apiVersion;

        public UserApi(RequestExecutor executor, string apiVersion) : base(executor, ServerUrl.User)
        {
            _apiVersion = apiVersion;
        }

        public void Login(string memberId, string password, string deviceId, string captcha, string captchaSid, Action<LoginProcess> callback)
        {
            Post("login", callback, ("memberId", memberId), ("password", password), ("deviceId", deviceId),
                ("captcha", captcha), ("captchaSid", captchaSid), ("apiVersion", _apiVersion));
        }

        public void ConfirmPinCodes(string sid, string smsCode, string emailCode, Action<LoginProcess> callback)
        {
            Post("confirm_pincodes", callback, ("sid", sid), ("smsCode", smsCode), ("emailCode", emailCode));
        }

        public void Logoff(string sid, Action<ApiResponse> callback)
        {
            Post("logoff", callback, ("sid", sid));
        }

        public void Register(string userAccountName, string userName, string city, string address, int country, string zipCode,
                             string email, string phoneFax, AccountType accountType, string password, string captcha, string captchaSid,
                             Action<ApiResponse> callback)
        {
            Post("register", callback, ("userAccountName", userAccountName), ("userName", userName), ("city", city), ("address", address),
                ("country", country), ("zipCode", zipCode), ("email", email), ("phoneFax", phoneFax), ("accountType", accountType),
                ("password", password), ("captcha", captcha), ("captchaSid", captchaSid), ("apiVersion", _apiVersion));
        }

        public void UpdateProfile(string sid, string userAccountName, string name, string city, string address, int? country, string zipCode,
                                  string email, string phoneFax, string password, Action<ApiResponse> callback)
        {
            // Any argument may be null, the country included; callers use null for a value that is
            // not to change, and how a null is sent is left to Post.
            Post("update_profile", callback, ("sid", sid), ("userAccountName", userAccountName), ("name", name), ("city", city),
                ("address", address), ("country", country), ("zipCode", zipCode), ("email", email), ("phoneFax", phoneFax), ("password", password));
        }

        public void GetAccounts(string sid, Action<AccountsResponse> callback)
        {
            Post("get_accounts", callback, ("sid", sid));
        }

        public void AddAccount(string sid, AccountCurrency currency, Action<CreatedAccount> callback)
        {
            // The currency picks the currency of the new account, and the answer is the created
            // account.
            Post("add_account", callback, ("sid", sid), ("currency", currency));
        }

        public void GetTransactions(string sid, int index, int count, Action<TransactionsResponse> callback)
        {
            // Like the support tickets, transactions are requested by index and count.
            Post("get_transactions", callback, ("sid", sid), ("index", index), ("count", count));
        }

        public void GetUserCaptcha(Action<UserCaptcha> callback)
        {
            // No session is sent, so a captcha can be fetched before login.
            Post("get_captcha", callback);
        }

        /// <summary>
        /// The server's time as text, "M/d/yy h:mm:ss tt, ..."; null when it cannot be had.
        /// </summary>
        public void GetTime(Action<string> callback)
        {
            Post("get_time", callback);
        }
    }
}
