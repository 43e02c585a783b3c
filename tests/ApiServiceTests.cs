using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.CommonApiData;
using Calvalin.BelroVex.Common.ApiDataModel.ExchangeApiData;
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
        private const string Password = "secret";
        private static readonly Country Us = new Country { CountryCode = 840, Name = "United States" };

        #region Helpers

        internal static T Wait<T>(Action<Action<T>> call)
        {
            var done = new TaskCompletionSource<T>();
            call(done.SetResult);
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(15)), "no answer");
            return done.Task.Result;
        }

        internal static T Ok<T>(T response) where T : ApiResponse
        {
            Assert.True(response.Status == ResponseStatus.Ok, response.Status + ": " + response.ErrorMessage);
            return response;
        }

        internal static string Captcha(ApiService api)
        {
            return ServerFixture.Printed("captcha " + Ok(Wait<UserCaptcha>(api.GetCaptcha)).Sid + " ");
        }

        /// <summary>
        /// Logs in with the captcha the server printed and, on a new device, the PIN it printed.
        /// </summary>
        internal static LoginProcess Login(ApiService api, string memberId, string password, string device)
        {
            var captcha = Captcha(api);
            var login = Ok(Wait<LoginProcess>(cb => api.Login(memberId, password, device, captcha, cb)));
            return login.NeedEmailCode ? Ok(Wait<LoginProcess>(cb => api.ConfirmPincodes(cb, emailCode: ServerFixture.Printed("pin " + memberId + " ")))) : login;
        }

        internal static ApiService SignUp(out string memberId, out string[] codeCard)
        {
            var api = new ApiService("a.1.1");
            var captcha = Captcha(api);
            Ok(Wait<ApiResponse>(cb => api.Register("ann", "Ann Lee", "Town", "Street 1", 840, "12345", "ann@example.com", "+1555", AccountType.Personal, Password, captcha, cb)));
            memberId = ServerFixture.Printed("member ");
            codeCard = ServerFixture.Printed("codecard " + memberId + " ").Split(' ').Select(code => code.Split(':')[1]).ToArray();
            Login(api, memberId, Password, "device-" + memberId);
            return api;
        }

        internal static ApiService SignUp()
        {
            return SignUp(out _, out _);
        }

        internal static string Account(ApiService api, AccountCurrency currency, int n = 0)
        {
            return api.User.GetAccountsByCurrency(currency)[n].AccountName;
        }

        internal static decimal Balance(ApiService api, string account)
        {
            return api.User.Accounts.Single(a => a.AccountName == account).Amount;
        }

        /// <summary>
        /// Bank-wire deposit; the server keeps 1.5 %.
        /// </summary>
        internal static void Deposit(ApiService api, string account, decimal amount)
        {
            var pre = Ok(Wait<PreDepositBankwire>(cb => api.DepositBankwire(new DepositBankwireData { AccountName = account, Amount = amount, BankCountry = Us, UserCountry = Us }, cb)));
            Ok(Wait<ApiResponse>(cb => api.DepositBankwire2(pre.Exchangers[0], null, cb)));
        }

        /// <summary>
        /// UpdateAccounts with autoupdate on, until UserAcccountsUpdated; autoupdate is off again after.
        /// </summary>
        internal static void Refresh(ApiService api)
        {
            var done = new ManualResetEventSlim();
            Action updated = done.Set;
            api.UserAcccountsUpdated += updated;
            api.SetAccountsAutoupdate(true);
            api.UpdateAccounts();
            Assert.True(done.Wait(TimeSpan.FromSeconds(15)), "no update");
            api.UserAcccountsUpdated -= updated;
            api.SetAccountsAutoupdate(false);
        }

        #endregion

        [Fact]
        public void SignUpThenLogin_TakeThePrintedCaptcha_AndAPrintedPinOnlyOnANewDevice()
        {
            var api = SignUp(out var memberId, out _);
            Assert.Equal("UEGB", string.Concat(api.User.Accounts.Select(a => a.AccountName[0])));
            Assert.Equal("Ann Lee", api.User.UserName);

            var refused = new ApiService("a.1.1");
            Assert.Equal(ResponseStatus.RequestError, Wait<ApiResponse>(cb => refused.Register("x", "X", "T", "S", 840, "1", "x@example.com", "1", AccountType.Business, "p", "wrong", cb)).Status);
            Assert.Equal(ResponseStatus.RequestError, Wait<LoginProcess>(cb => refused.Login(memberId, Password, "device-" + memberId, "wrong", cb)).Status);
            Assert.Null(refused.LoginProcess);
            Assert.False(Login(refused, memberId, Password, "device-" + memberId).NeedEmailCode);

            var newDevice = new ApiService("a.1.1");
            var captcha = Captcha(newDevice);
            Assert.True(Ok(Wait<LoginProcess>(cb => newDevice.Login(memberId, Password, "other", captcha, cb))).NeedEmailCode);
            Assert.Null(newDevice.User);
            Assert.Equal(ResponseStatus.RequestError, Wait<LoginProcess>(cb => newDevice.ConfirmPincodes(cb, emailCode: "wrong")).Status);
            Ok(Wait<LoginProcess>(cb => newDevice.ConfirmPincodes(cb, emailCode: ServerFixture.Printed("pin " + memberId + " "))));
            Assert.Equal(api.User.Accounts.Select(a => a.AccountName), newDevice.User.Accounts.Select(a => a.AccountName));
        }

        [Fact]
        public void Logout_ClearsUserData_AndTheOldSidAnswersSessionExpired()
        {
            var api = SignUp();
            var cleared = false;
            api.UserDataCleared += () => cleared = true;
            Ok(Wait<ApiResponse>(api.Logout));
            Assert.True(cleared);
            Assert.Equal(ResponseStatus.SessionExpired, Wait<ExchangeRatesData>(api.GetRates).Status);

            var failed = new ManualResetEventSlim();
            api.UserAcccountsUpdateFailed += failed.Set;
            api.GetTransactions(1, 5, _ => Assert.Fail("a failed page reaches the callback"));
            Assert.True(failed.Wait(TimeSpan.FromSeconds(15)));
        }

        [Theory]
        [InlineData("http://127.0.0.1:1/", "user_get_accounts")]
        [InlineData(null, "user_captcha_image")]
        [InlineData(null, "user_get_time")]
        [InlineData(null, "common_get_countries")]
        public void Executor_AnswersRequestFailOnAWorkerThread_ForTransportFailuresAndIncompleteAnswers(string root, string action)
        {
            var caller = Environment.CurrentManagedThreadId;
            var thread = caller;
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
            api.UserAcccountsUpdateFailed += () => failed++;
            api.SetAccountsAutoupdate(false);
            api.UpdateAccounts();
            Assert.Equal(1, failed);

            var usd = Account(api, AccountCurrency.Usd);
            Deposit(api, usd, 100m);
            Assert.Equal(0m, Balance(api, usd));
            Refresh(api);
            Assert.Equal(98.5m, Balance(api, usd));
            var transaction = Assert.Single(api.GetAllTransactions());
            Assert.Equal((usd, 98.5), (transaction.AccountName, transaction.Amount));
            Assert.Equal(DateTime.UtcNow.Date, transaction.DateTime.Date);
            Assert.Equal(0, api.AddTransactions);
        }

        [Fact]
        public void AddAccount_OpensAccountsOfTheCurrency_UntilAdditionalAccountCountRunsOut()
        {
            var api = SignUp();
            foreach (var currency in new[] { AccountCurrency.Btc, AccountCurrency.Gold, AccountCurrency.Eur })
            {
                var created = Ok(Wait<CreatedAccount>(cb => api.AddAccount(currency, cb)));
                Assert.Equal(currency, created.NewAccount.AccountCurrency);
                Assert.Contains(created.NewAccount, api.User.Accounts);
            }
            Assert.Equal(0, api.User.AdditionalAccountCount);
            Assert.Equal(ResponseStatus.RequestError, Wait<CreatedAccount>(cb => api.AddAccount(AccountCurrency.Usd, cb)).Status);
            Assert.Equal(7, api.User.Accounts.Count);
        }

        [Fact]
        public void UpdateProfile_ChangesServerAndLocalUser_EmptyTextClearsOnlyTheNullableFields()
        {
            var api = SignUp(out var memberId, out _);
            Ok(Wait<ApiResponse>(cb => api.UpdateProfile(cb, name: "Ann Smith", city: "", address: "", password: "secret2")));
            Assert.Equal(("Ann Smith", "Town", ""), (api.User.UserName, api.User.City, api.User.Address));
            var user = Login(new ApiService("a.1.1"), memberId, "secret2", "device-" + memberId).User;
            Assert.Equal(("Ann Smith", "Town", ""), (user.UserName, user.City, user.Address));
        }

        [Fact]
        public void SendPayment_MovesAmountAndFee_AndOverTheLimitWaitsForTheCodeCard()
        {
            var payer = SignUp(out _, out var card);
            var payee = SignUp();
            var from = Account(payer, AccountCurrency.Usd);
            var to = Account(payee, AccountCurrency.Usd);
            Deposit(payer, from, 5000m);
            Refresh(payer);

            var fee = Ok(Wait<PaymentFee>(cb => payer.GetPaymentFee(100m, AccountCurrency.Usd, cb))).Fee;
            Assert.Equal(0.5m, fee);
            Assert.Equal(0, Ok(Wait<SendPaymentResponse>(cb => payer.SendPayment(from, to, 100m, fee, "rent", cb))).CodeCardNumber);
            Assert.Equal((4824.5m, 1), (Balance(payer, from), payer.AddTransactions));

            var big = Ok(Wait<SendPaymentResponse>(cb => payer.SendPayment(from, to, 2000m, 10m, "car", cb)));
            Assert.InRange(big.CodeCardNumber, 1, card.Length);
            Assert.Equal((4824.5m, 1), (Balance(payer, from), payer.AddTransactions));
            Assert.Equal(ResponseStatus.RequestError, Wait<SendCardCodeResponse>(cb => payer.PaymentCardcode("0", big.OperationId, from, to, 2000m, 10m, cb)).Status);
            Ok(Wait<SendCardCodeResponse>(cb => payer.PaymentCardcode(card[big.CodeCardNumber - 1], big.OperationId, from, to, 2000m, 10m, cb)));
            Assert.Equal((2814.5m, 2), (Balance(payer, from), payer.AddTransactions));

            Assert.Equal(ResponseStatus.RequestError, Wait<SendPaymentResponse>(cb => payer.SendPayment(from, Account(payee, AccountCurrency.Eur), 1m, 0m, "", cb)).Status);
            Assert.Equal(ResponseStatus.RequestError, Wait<SendPaymentResponse>(cb => payer.SendPayment(from, to, 9000m, 45m, "", cb)).Status);
            Refresh(payer);
            Refresh(payee);
            Assert.Equal((2814.5m, 2100m), (Balance(payer, from), Balance(payee, to)));
        }

        [Fact]
        public void ProcessExchange_ConvertsAtTheServersRate_AndRefusesAnotherRate()
        {
            var api = SignUp();
            var usd = Account(api, AccountCurrency.Usd);
            var eur = Account(api, AccountCurrency.Eur);
            Deposit(api, usd, 1000m);
            Refresh(api);
            var rates = Ok(Wait<ExchangeRatesData>(api.GetRates)).Rates;
            Assert.Equal(12, rates.Count);
            var rate = (decimal)rates[ExchangeDirection.Usd_Eur];
            Assert.Equal(ResponseStatus.RequestError, Wait<ApiResponse>(cb => api.ProcessExchange(usd, eur, 100m, rate * 2, cb)).Status);
            Ok(Wait<ApiResponse>(cb => api.ProcessExchange(usd, eur, 100m, rate, cb)));
            Assert.Equal((885m, 100m * rate, 1), (Balance(api, usd), Balance(api, eur), api.AddTransactions));
            Refresh(api);
            Assert.Equal((885m, 100m * rate), (Balance(api, usd), Balance(api, eur)));
        }

        [Fact]
        public void BankWires_GoOnWithTheChosenExchangers_AndAWithdrawalOverTheLimitAsksTheCodeCard()
        {
            var api = SignUp(out _, out var card);
            var usd = Account(api, AccountCurrency.Usd);
            var pre = Ok(Wait<PreDepositBankwire>(cb => api.DepositBankwire(new DepositBankwireData { AccountName = usd, Amount = 3000m, BankCountry = Us, UserCountry = Us }, cb)));
            Assert.Equal(45m, pre.Fee);
            Ok(Wait<ApiResponse>(cb => api.DepositBankwire2(pre.Exchangers[0], pre.Exchangers[1], cb)));
            Assert.Equal(1, api.AddTransactions);
            Assert.Equal(ResponseStatus.RequestError, Wait<ApiResponse>(cb => api.DepositBankwire2(pre.Exchangers[0], null, cb)).Status);
            Refresh(api);
            Assert.Equal(2955m, Balance(api, usd));

            var account = api.User.Accounts.Single(a => a.AccountName == usd);
            var data = new WithdrawBankwireData { AccountName = usd, Amount = 100m, BankCountry = Us, UserCountry = Us, BankName = "First Bank", Swift = "FBNKUS33", BankAccount = "123456789" };
            var exchanger = Ok(Wait<PreWithdrawBankwireResponse>(cb => api.WithdrawBankwire(data, cb))).Exchangers[0];
            Assert.Equal(0, Ok(Wait<WithdrawBankwireResponse>(cb => api.WithdrawBankwire2(exchanger, null, account, 100m, cb))).CodeCardNumber);
            Assert.Equal(2855m, account.Amount);
            data.Amount = 2000m;
            Assert.Equal(30m, Ok(Wait<PreWithdrawBankwireResponse>(cb => api.WithdrawBankwire(data, cb))).Fee);
            var big = Ok(Wait<WithdrawBankwireResponse>(cb => api.WithdrawBankwire2(exchanger, null, account, 2000m, cb)));
            Assert.Equal(2855m, account.Amount);
            Ok(Wait<SendCardCodeResponse>(cb => api.WithdrawBankwireCardcode(card[big.CodeCardNumber - 1], big.OperationId, usd, 2000m, cb)));
            Assert.Equal((855m, 2), (account.Amount, api.AddTransactions));
            Refresh(api);
            Assert.Equal(823.5m, Balance(api, usd));
        }

        [Fact]
        public void CashTerminalOrder_GivesAnOrderToPayInTime()
        {
            var api = SignUp();
            var order = Ok(Wait<CashTerminalOrder>(cb => api.DepositCashterminalOrder(Account(api, AccountCurrency.Eur), 50m, "+15550100", cb))).Order;
            Assert.Equal("50", order.MinAmount);
            Assert.True(order.SendBefore > DateTime.UtcNow.AddDays(2));
            Assert.Equal(ResponseStatus.RequestError, Wait<CashTerminalOrder>(cb => api.DepositCashterminalOrder("U1", 50m, "+15550100", cb)).Status);
        }

        [Fact]
        public void EVouchers_WithdrawnByOneMember_AreDepositedByAnother_OverTheLimitAfterTheCodeCard()
        {
            var giver = SignUp(out _, out var card);
            var taker = SignUp();
            var usd = Account(giver, AccountCurrency.Usd);
            Deposit(giver, usd, 3000m);
            Refresh(giver);

            var voucher = Ok(Wait<WithdrawedEVoucher>(cb => giver.WithdrawEVoucher(usd, 100m, cb)));
            Assert.Equal((1m, 2854m, 1), (voucher.Fee, Balance(giver, usd), giver.AddTransactions));
            Assert.Equal(voucher.EVoucher.Number, Assert.Single(Ok(Wait<OrderedEVouchers>(giver.GetEVoucherList)).EvoucherList).Number);

            var big = Ok(Wait<WithdrawedEVoucher>(cb => giver.WithdrawEVoucher(usd, 2000m, cb)));
            Assert.Null(big.EVoucher);
            Assert.Equal(2854m, Balance(giver, usd));
            var issued = Ok(Wait<SendCardCodeResponse>(cb => giver.EVoucherCardcode(card[big.CodeCardNumber - 1], big.OperationId, usd, 2000m, cb))).EVOucher;
            Assert.Equal((2000m, 854m), (issued.Amount, Balance(giver, usd)));

            var activation = Ok(Wait<EvoucherActivation>(cb => taker.DepositEvoucher(voucher.EVoucher.Number, voucher.EVoucher.Code, cb)));
            Assert.Equal((100m, AccountCurrency.Usd), (activation.Amount, activation.Currency));
            Assert.Equal(ResponseStatus.RequestError, Wait<ApiResponse>(cb => taker.ConfirmDepositEvoucher(Account(taker, AccountCurrency.Eur), 100m, cb)).Status);
            var to = Account(taker, AccountCurrency.Usd);
            Ok(Wait<ApiResponse>(cb => taker.ConfirmDepositEvoucher(to, activation.Amount, cb)));
            Assert.Equal((100m, 1), (Balance(taker, to), taker.AddTransactions));
            Assert.Equal(ResponseStatus.RequestError, Wait<EvoucherActivation>(cb => taker.DepositEvoucher(voucher.EVoucher.Number, voucher.EVoucher.Code, cb)).Status);
            Refresh(taker);
            Assert.Equal(100m, Balance(taker, to));
        }

        [Fact]
        public void Tickets_ReloadAfterANewOne_PageOlderOnes_AndAnswersAndClosingShowInTheCache()
        {
            var api = SignUp();
            var department = Ok(Wait<DepartmentList>(api.GetDepartments)).Departments[0];
            foreach (var subject in new[] { "one", "two", "three" })
                Ok(Wait<ApiResponse>(cb => api.CreateTicket(subject, department, "text " + subject, cb)));
            Assert.True(api.NeedUploadTickets);
            Assert.Equal(ResponseStatus.RequestError, Wait<ApiResponse>(cb => api.CreateTicket("x", "No such department", "x", cb)).Status);

            var first = Wait<(TicketList List, bool Finished)>(cb => api.GetTickets(1, 2, true, (list, finished) => cb((list, finished))));
            Assert.Equal(new[] { "three", "two" }, first.List.Messages.Select(t => t.Subject));
            Assert.False(first.Finished || api.NeedUploadTickets);
            var more = Wait<(TicketList List, bool Finished)>(cb => api.GetTickets(3, 2, false, (list, finished) => cb((list, finished))));
            Assert.Equal(new[] { "three", "two", "one" }, more.List.Messages.Select(t => t.Subject));
            Assert.True(more.Finished);
            Assert.Equal(2, first.List.Messages.Count);
            Assert.Same(api.GetCachedTickets(), Wait<(TicketList List, bool)>(cb => api.GetTickets(1, 2, true, (list, finished) => cb((list, finished)))).List.Messages);
            Assert.Throws<Exception>(() => api.GetTickets(0, 2, false, (list, finished) => { }));

            var ticket = api.GetCachedTickets()[0];
            Assert.Equal("text three", Assert.Single(Ok(Wait<TicketMessages>(cb => api.GetTicketMessages(ticket.Id, cb))).Messages).Text);
            Ok(Wait<ApiResponse>(cb => api.SendAnswer(ticket.Id, "more", cb)));
            Assert.Equal("more", Wait<TicketMessages>(cb => api.GetTicketMessages(ticket.Id, cb)).Messages[0].Text);
            Assert.Equal(new[] { "more", "text three" }, Ok(Wait<TicketMessages>(cb => api.GetTicketMessages(ticket.Id, cb, true))).Messages.Select(m => m.Text));
            Ok(Wait<ApiResponse>(cb => api.CloseTicket(ticket.Id, cb)));
            Assert.Equal(TicketStatus.Closed, ticket.Status);
            Assert.Equal(ResponseStatus.RequestError, Wait<ApiResponse>(cb => api.SendAnswer(ticket.Id, "again", cb)).Status);
        }

        [Fact]
        public void PayeesDepartmentsAndPartners_AreFetchedOnce_AndOnlyPayeesGoWithClear()
        {
            var api = SignUp();
            var other = SignUp();
            var payees = Ok(Wait<PayeeList>(api.GetPayees));
            Assert.Empty(payees.Payees);
            Ok(Wait<ApiResponse>(cb => api.AddPayee("Bob", Account(other, AccountCurrency.Eur), "bob@example.com", null, cb)));
            Assert.Equal(ResponseStatus.RequestError, Wait<ApiResponse>(cb => api.AddPayee("Nobody", "U1", null, null, cb)).Status);
            Assert.Same(payees, Wait<PayeeList>(api.GetPayees));
            Assert.Equal("Bob", Assert.Single(payees.Payees).Name);

            var departments = Ok(Wait<DepartmentList>(api.GetDepartments));
            Assert.Same(departments, Wait<DepartmentList>(api.GetDepartments));
            var partners = Ok(Wait<PartnerList>(api.GetCertifiedPartners));
            Assert.NotEmpty(partners.Partners);
            Assert.Same(partners, Wait<PartnerList>(api.GetCertifiedPartners));

            api.Clear();
            Assert.Equal((false, true, true), (api.IsPayeesCached(), api.IsDepartmentsCached(), api.IsCertifiedPartnersCached()));
        }

        [Fact]
        public void GetTransactions_MergesPagesWithoutDuplicates_AndARefreshFetchesTwiceTheOperationsMade()
        {
            var api = SignUp();
            Ok(Wait<CreatedAccount>(cb => api.AddAccount(AccountCurrency.Usd, cb)));
            var from = Account(api, AccountCurrency.Usd);
            var to = Account(api, AccountCurrency.Usd, 1);
            Deposit(api, from, 1000m);
            for (var i = 0; i < 5; i++)
                Ok(Wait<SendPaymentResponse>(cb => api.SendPayment(from, to, 1m, 0.01m, "", cb)));
            Assert.Equal(6, api.AddTransactions);

            var page = Ok(Wait<TransactionListWrapper>(cb => api.GetTransactions(1, 4, cb)));
            Assert.False(page.IsItAll);
            page = Ok(Wait<TransactionListWrapper>(cb => api.GetTransactions(3, 4, cb)));
            Assert.Equal(new long[] { 11, 10, 9, 8, 7, 6 }, page.Transactions.Select(t => t.Id));

            // 6 operations: the refresh asks for 20 from the start instead of 10, so all 11 come.
            Refresh(api);
            Assert.Equal(Enumerable.Range(1, 11).Reverse().Select(i => (long)i), api.GetAllTransactions().Select(t => t.Id));
            Assert.Equal(0, api.AddTransactions);
        }

        [Fact]
        public void GetDateAndCountries_ComeFromTheServer_InTheFormsTheirReadersParse()
        {
            var api = new ApiService("a.1.1");
            var text = Wait<string>(api.GetDate);
            var time = DateTime.ParseExact(text.Substring(0, text.IndexOf(',')), "M/d/yy h:mm:ss tt", CultureInfo.InvariantCulture);
            Assert.InRange(time, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.Contains(Wait<CountryList>(api.GetContries).CountriesList, c => c.CountryCode == 840 && c.Name == "United States");
        }
    }
}
