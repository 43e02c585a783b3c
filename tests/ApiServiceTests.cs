/*
 * Drives ApiService and RequestExecutor end to end against the server that ServerFixture runs. The
 * tests turn callback methods into blocking calls and read captchas, PINs, member ids and code
 * cards from the lines that server prints. The helpers build on each other: Wait blocks for one
 * callback, Ok asserts its status, Captcha and Login chain the captcha and PIN steps, and SignUp
 * registers and logs in a fresh member so each test starts from its own accounts. Deposit and
 * Refresh then change money at the server and pull it into the local User, which the tests compare
 * with cached lists, pages and events.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.CommonApiData;
using Calvalin.BelroVex.Common.ApiDataModel.PaymentApiData;
using Calvalin.BelroVex.Common.ApiDataModel.SupportApiData;
using Calvalin.BelroVex.Common.ApiDataModel.TransferApiData;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.BelroVex.Common.Enums;
using Calvalin.BelroVex.Common.Requests;
using Xunit;

namespace BelroVex.Tests
{
    /// <summary>
    /// ApiService as the app uses it, against the server stand-in started by ServerFixture.
    /// </summary>
    public class ApiServiceTests
    {
        /// <summary>
        /// Password every SignUp member gets; the login and profile tests sign in with it.
        /// </summary>
        private const string Password = "secret";
        private static readonly Country Us = new Country { CountryCode = 840, Name = "United States" };

        #region Helpers

        /// <summary>
        /// SetResult of the completion source is the callback, and the test blocks up to 15 seconds
        /// for it; a callback that ran twice would make SetResult throw, so each wrapped call must
        /// answer exactly once.
        /// </summary>
        internal static T Wait<T>(Action<Action<T>> call)
        {
            var done = new TaskCompletionSource<T>();
            call(done.SetResult);
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(15)), "no answer");
            return done.Task.Result;
        }

        /// <summary>
        /// Fails the test with the status and the server's message when the answer is not Ok, and
        /// otherwise returns the same response so calls can be chained.
        /// </summary>
        internal static T Ok<T>(T response) where T : ApiResponse
        {
            Assert.True(response.Status == ResponseStatus.Ok, response.Status + ": " + response.ErrorMessage);
            return response;
        }

        internal static string Captcha(ApiService api)
        {
            // Asks for a captcha session, then reads the text the server printed for that sid; the
            // trailing space keeps the prefix from matching a longer sid that begins with this
            // one.
            return ServerFixture.Printed("captcha " + Ok(Wait<UserCaptcha>(api.GetCaptcha)).Sid + " ");
        }

        /// <summary>
        /// Logs in with the captcha the server printed and, on a new device, the PIN it printed.
        /// </summary>
        internal static LoginProcess Login(ApiService api, string memberId, string password, string device)
        {
            var captcha = Captcha(api);
            var login = Ok(Wait<LoginProcess>(cb => api.Login(memberId, password, device, captcha, cb)));
            // A device the server has not seen sets NeedEmailCode; the PIN printed for this member
            // is then confirmed, and that second response takes the place of the first.
            return login.NeedEmailCode ? Ok(Wait<LoginProcess>(cb => api.ConfirmPincodes(cb, emailCode: ServerFixture.Printed("pin " + memberId + " ")))) : login;
        }

        internal static ApiService SignUp(out string memberId, out string[] codeCard)
        {
            // Each sign-up gets its own ApiService, so a test can hold two members at once.
            var api = new ApiService("a.1.1");
            var captcha = Captcha(api);
            Ok(Wait<ApiResponse>(cb => api.Register("ann", "Ann Lee", "Town", "Street 1", 840, "12345", "ann@example.com", "+1555", AccountType.Personal, Password, captcha, cb)));
            // The new member id is taken from the server's output, because the Register response
            // is only checked for Ok.
            memberId = ServerFixture.Printed("member ");
            // The printed card is a list of entries separated by spaces, each holding a colon;
            // only the part after the colon is kept, so an entry written 1:ab becomes ab.
            codeCard = ServerFixture.Printed("codecard " + memberId + " ").Split(' ').Select(code => code.Split(':')[1]).ToArray();
            // The device name is built from the member id, so this first login of each member
            // comes from a device the server has not seen.
            Login(api, memberId, Password, "device-" + memberId);
            return api;
        }

        internal static ApiService SignUp()
        {
            return SignUp(out _, out _);
        }

        internal static string Account(ApiService api, AccountCurrency currency, int n = 0)
        {
            // Picks the n-th account of that currency in the order User keeps them; a second USD
            // account exists only after AddAccount.
            return api.User.GetAccountsByCurrency(currency)[n].AccountName;
        }

        internal static decimal Balance(ApiService api, string account)
        {
            // Reads the locally cached amount, not the server's; Single fails if the name matches
            // no account or more than one.
            return api.User.Accounts.Single(a => a.AccountName == account).Amount;
        }

        /// <summary>
        /// Bank-wire deposit; the server keeps 1.5 %.
        /// </summary>
        internal static void Deposit(ApiService api, string account, decimal amount)
        {
            // The first step returns the exchangers on offer, and the second step confirms the
            // first of them; 100 deposited shows as 98.5 after Refresh.
            var pre = Ok(Wait<PreDepositBankwire>(cb => api.DepositBankwire(new DepositBankwireData { AccountName = account, Amount = amount, BankCountry = Us, UserCountry = Us }, cb)));
            Ok(Wait<ApiResponse>(cb => api.DepositBankwire2(pre.Exchangers[0], null, cb)));
        }

        /// <summary>
        /// UpdateAccounts with autoupdate on, until UserAccountsUpdated; autoupdate is off again after.
        /// </summary>
        internal static void Refresh(ApiService api)
        {
            var done = new ManualResetEventSlim();
            Action updated = done.Set;
            // The handler is attached before autoupdate is switched on and UpdateAccounts runs, so
            // an update that finishes quickly is not missed.
            api.UserAccountsUpdated += updated;
            api.SetAccountsAutoupdate(true);
            api.UpdateAccounts();
            Assert.True(done.Wait(TimeSpan.FromSeconds(15)), "no update");
            api.UserAccountsUpdated -= updated;
            // With autoupdate off again, a later UpdateAccounts raises UserAccountsUpdateFailed
            // until Refresh runs once more.
            api.SetAccountsAutoupdate(false);
        }

        #endregion

        [Theory]
        [InlineData("http://127.0.0.1:1/", "user_get_accounts")]
        [InlineData(null, "user_captcha_image")]
        [InlineData(null, "user_get_time")]
        [InlineData(null, "common_get_countries")]
        public void Executor_AnswersRequestFailOnAWorkerThread_ForTransportFailuresAndIncompleteAnswers(string root, string action)
        {
            // thread starts equal to the caller, so the last assertion passes only if the callback
            // recorded a different thread.
            var caller = Environment.CurrentManagedThreadId;
            var thread = caller;
            // The first row points at a port nothing listens on; the others ask the server for
            // actions whose answers are read as AccountsResponse. Both kinds must end in
            // RequestFail with a message.
            var response = Wait<AccountsResponse>(cb => RequestExecutor.Instance.Execute(new RequestWithCallback<AccountsResponse>(
                (root ?? ServerFixture.Url) + action + ".asp", r => { thread = Environment.CurrentManagedThreadId; cb(r); })));
            Assert.Equal(ResponseStatus.RequestFail, response.Status);
            Assert.False(string.IsNullOrEmpty(response.ErrorMessage));
            Assert.NotEqual(caller, thread);
        }

        [Fact]
        public void UpdateAccounts_RefusesWhileAutoupdateIsOff_ElseLoadsAccountsAndHistory()
        {
            var api = SignUp();
            var failed = 0;
            api.UserAccountsUpdateFailed += () => failed++;
            // The failure is counted at once, without waiting, so UpdateAccounts raises the event
            // before it returns.
            api.SetAccountsAutoupdate(false);
            api.UpdateAccounts();
            Assert.Equal(1, failed);

            var usd = Account(api, AccountCurrency.Usd);
            Deposit(api, usd, 100m);
            // The deposit is done at the server, but the local User still shows 0 until Refresh
            // reloads the accounts.
            Assert.Equal(0m, Balance(api, usd));
            Refresh(api);
            Assert.Equal(98.5m, Balance(api, usd));
            // Refresh also loads the history: one transaction of 98.5 on the USD account, dated
            // today in UTC, and AddTransactions is back to 0 once the reload has taken it in.
            var transaction = Assert.Single(api.GetAllTransactions());
            Assert.Equal((usd, 98.5), (transaction.AccountName, transaction.Amount));
            Assert.Equal(DateTime.UtcNow.Date, transaction.DateTime.Date);
            Assert.Equal(0, api.AddTransactions);
        }

        [Fact]
        public void UpdateProfile_ChangesServerAndLocalUser_EmptyTextClearsOnlyTheNullableFields()
        {
            var api = SignUp(out var memberId, out _);
            // City and address are both sent empty: city keeps its old value, address becomes
            // empty, and the new password is checked by a fresh login.
            Ok(Wait<ApiResponse>(cb => api.UpdateProfile(cb, name: "Ann Smith", city: "", address: "", password: "secret2")));
            Assert.Equal(("Ann Smith", "Town", ""), (api.User.UserName, api.User.City, api.User.Address));
            // A new ApiService signing in with the new password shows that the server stored the
            // fields, not only the local User.
            var user = Login(new ApiService("a.1.1"), memberId, "secret2", "device-" + memberId).User;
            Assert.Equal(("Ann Smith", "Town", ""), (user.UserName, user.City, user.Address));
        }

        [Fact]
        public void Tickets_ReloadAfterANewOne_PageOlderOnes_AndAnswersAndClosingShowInTheCache()
        {
            var api = SignUp();
            var department = Ok(Wait<DepartmentList>(api.GetDepartments)).Departments[0];
            foreach (var subject in new[] { "one", "two", "three" })
                Ok(Wait<ApiResponse>(cb => api.CreateTicket(subject, department, "text " + subject, cb)));
            // CreateTicket marks the cached list as stale until the next reloading GetTickets.
            Assert.True(api.NeedUploadTickets);
            // An unknown department is refused by the server as RequestError, not RequestFail.
            Assert.Equal(ResponseStatus.RequestError, Wait<ApiResponse>(cb => api.CreateTicket("x", "No such department", "x", cb)).Status);

            // Start 1, count 2 and reload return the newest two, three then two; Finished is false
            // and NeedUploadTickets is cleared.
            var first = Wait<(TicketList List, bool Finished)>(cb => api.GetTickets(1, 2, true, (list, finished) => cb((list, finished))));
            Assert.Equal(new[] { "three", "two" }, first.List.Messages.Select(t => t.Subject));
            Assert.False(first.Finished || api.NeedUploadTickets);
            // Start 3 without reload brings the one entry left and adds it after the cached two,
            // so the list holds all three and Finished is true.
            var more = Wait<(TicketList List, bool Finished)>(cb => api.GetTickets(3, 2, false, (list, finished) => cb((list, finished))));
            Assert.Equal(new[] { "three", "two", "one" }, more.List.Messages.Select(t => t.Subject));
            Assert.True(more.Finished);
            // The first page's list still holds two entries after the next page came, so that
            // later page did not grow it.
            Assert.Equal(2, first.List.Messages.Count);
            // A reloading call hands back the very list that GetCachedTickets returns.
            Assert.Same(api.GetCachedTickets(), Wait<(TicketList List, bool)>(cb => api.GetTickets(1, 2, true, (list, finished) => cb((list, finished)))).List.Messages);
            // Start 0 is rejected by throwing a plain Exception synchronously, so the callback
            // never runs.
            Assert.Throws<Exception>(() => api.GetTickets(0, 2, false, (list, finished) => { }));

            // Index 0 of the cache is the newest entry, subject three, whose only message is its
            // opening text.
            var ticket = api.GetCachedTickets()[0];
            Assert.Equal("text three", Assert.Single(Ok(Wait<TicketMessages>(cb => api.GetTicketMessages(ticket.Id, cb))).Messages).Text);
            Ok(Wait<ApiResponse>(cb => api.SendAnswer(ticket.Id, "more", cb)));
            // After SendAnswer the newest message comes first.
            Assert.Equal("more", Wait<TicketMessages>(cb => api.GetTicketMessages(ticket.Id, cb)).Messages[0].Text);
            // With the third argument true, both messages come back, newest first.
            Assert.Equal(new[] { "more", "text three" }, Ok(Wait<TicketMessages>(cb => api.GetTicketMessages(ticket.Id, cb, true))).Messages.Select(m => m.Text));
            Ok(Wait<ApiResponse>(cb => api.CloseTicket(ticket.Id, cb)));
            // CloseTicket updates the cached object itself, so the entry taken from the cache
            // earlier now shows Closed.
            Assert.Equal(TicketStatus.Closed, ticket.Status);
            // A closed entry accepts no further answers.
            Assert.Equal(ResponseStatus.RequestError, Wait<ApiResponse>(cb => api.SendAnswer(ticket.Id, "again", cb)).Status);
        }

        [Fact]
        public void PayeesDepartmentsAndPartners_AreFetchedOnce_AndOnlyPayeesGoWithClear()
        {
            var api = SignUp();
            var other = SignUp();
            // Each new member starts with no payees.
            var payees = Ok(Wait<PayeeList>(api.GetPayees));
            Assert.Empty(payees.Payees);
            // The payee gets the other member's EUR account; the one added lands in the list
            // already fetched, while an account no member holds is refused.
            Ok(Wait<ApiResponse>(cb => api.AddPayee("Bob", Account(other, AccountCurrency.Eur), "bob@example.com", null, cb)));
            Assert.Equal(ResponseStatus.RequestError, Wait<ApiResponse>(cb => api.AddPayee("Nobody", "U1", null, null, cb)).Status);
            // GetPayees answers from the cache with the same instance, which now holds the added
            // payee.
            Assert.Same(payees, Wait<PayeeList>(api.GetPayees));
            Assert.Equal("Bob", Assert.Single(payees.Payees).Name);

            var departments = Ok(Wait<DepartmentList>(api.GetDepartments));
            Assert.Same(departments, Wait<DepartmentList>(api.GetDepartments));
            var partners = Ok(Wait<PartnerList>(api.GetCertifiedPartners));
            Assert.NotEmpty(partners.Partners);
            Assert.Same(partners, Wait<PartnerList>(api.GetCertifiedPartners));

            // Clear drops only the payees; departments and certified partners stay cached.
            api.Clear();
            Assert.Equal((false, true, true), (api.IsPayeesCached(), api.IsDepartmentsCached(), api.IsCertifiedPartnersCached()));
        }

        [Fact]
        public void GetTransactions_MergesPagesWithoutDuplicates_ARefreshFetchesTwiceTheOperationsMade_AndAFailedPageOnlyRaisesUpdateFailed()
        {
            var api = SignUp();
            // A second USD account, so that payments move between two accounts of one member.
            Ok(Wait<CreatedAccount>(cb => api.AddAccount(AccountCurrency.Usd, cb)));
            var from = Account(api, AccountCurrency.Usd);
            var to = Account(api, AccountCurrency.Usd, 1);
            Deposit(api, from, 1000m);
            for (var i = 0; i < 5; i++)
                Ok(Wait<SendPaymentResponse>(cb => api.SendPayment(from, to, 1m, 0.01m, "", cb)));
            // Each payment between own accounts adds two transactions, so one deposit and five
            // payments make 11 in all, while AddTransactions counts the six operations.
            Assert.Equal(6, api.AddTransactions);

            // Pages of 4 starting at 1 and at 3 overlap on ids 9 and 8; the merged list keeps them
            // once, giving ids 11 down to 6.
            var page = Ok(Wait<TransactionListWrapper>(cb => api.GetTransactions(1, 4, cb)));
            Assert.False(page.IsItAll);
            page = Ok(Wait<TransactionListWrapper>(cb => api.GetTransactions(3, 4, cb)));
            Assert.Equal(new long[] { 11, 10, 9, 8, 7, 6 }, page.Transactions.Select(t => t.Id));

            // 6 operations: the refresh asks for 20 from the start instead of 10, so all 11 come.
            Refresh(api);
            Assert.Equal(Enumerable.Range(1, 11).Reverse().Select(i => (long)i), api.GetAllTransactions().Select(t => t.Id));
            // Once the refresh has loaded everything, the operation count is reset.
            Assert.Equal(0, api.AddTransactions);

            // A page that fails raises UserAccountsUpdateFailed instead of reaching the callback.
            Ok(Wait<ApiResponse>(api.Logout));
            var failed = new ManualResetEventSlim();
            api.UserAccountsUpdateFailed += failed.Set;
            api.GetTransactions(1, 5, _ => Assert.Fail("a failed page reaches the callback"));
            // Only the event is awaited; the handler stays attached to this api for the rest of
            // the test.
            Assert.True(failed.Wait(TimeSpan.FromSeconds(15)));
        }
    }
}
