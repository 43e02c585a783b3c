/*
 * Drives the Payment and Exchange pages through the app shell. Each Do step sends text commands
 * such as page, type and click, and returns the rendered screen as text for the asserts to search.
 * Member sets up a funded member: it returns the server session as api and gives the USD account
 * and code card through out parameters. Session() is the app's own session. Most results are
 * checked twice: on the app's session or screen right after the action, and on the server after
 * Refresh(api). The two must agree.
 */
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.Enums;
using CreatedAccount = Calvalin.BelroVex.Common.ApiDataModel.UserApiData.CreatedAccount;
using PayeeList = Calvalin.BelroVex.Common.ApiDataModel.PaymentApiData.PayeeList;
using Xunit;
using static BelroVex.Tests.ApiServiceTests;
using static BelroVex.Tests.AppShell;

namespace BelroVex.Tests
{
	/// <summary>
	/// The Payment (page 0) and Exchange (page 1) pages, as a new member (most with 1970 USD, a bank
	/// wire of 2000).
	/// </summary>
	public class PaymentJobsTests
	{
		/// <summary>
		/// Picks the first source account from the spinner, types a destination and an amount, then
		/// submits. It returns the screen after the last step, so callers see either a toast or the
		/// confirmation.
		/// </summary>
		private static string Pay(string to, string amount)
		{
			return Do("page 0", "touch payment_account_source_spinner", "item listview 0",
				"type payment_destination_account " + to, "type payment_amount " + amount, "click payment_processing_button");
		}

		[Fact]
		public void Payment_ToAPayeeFromTheServer_ShowsTheFee_SendsIt_AndClearsTheForm()
		{
			var api = Member(out var usd, out _, 2000m);
			var to = Account(SignUp(), AccountCurrency.Usd);
			// Registers the other member's account as payee Bob at the server before the page is
			// opened, so the payee list already holds it.
			Ok(Wait<ApiResponse>(cb => api.AddPayee("Bob", to, "", "", cb)));

			// The spinner row shows the member's USD account at 1970.00 USD.
			Assert.Contains("#0 " + usd + " | 1970.00 USD", Do("page 0", "touch payment_account_source_spinner"));
			var screen = Do("item listview 0", "touch payment_payee");
			Assert.Contains("#0 Bob", screen);
			Assert.Contains("addPayeeFooter TextView \"Add payee\"", screen);
			// Picking payee 0 fills the destination field with that payee's account.
			Assert.Contains("payment_destination_account EditText \"" + to + "\"", Do("item listview 0"));

			screen = Do("type payment_amount 100", "click payment_processing_button");
			Assert.Contains("accountName TextView \"" + to + "\"", screen);
			Assert.Contains("each_value TextView \"1970.00 USD\"", screen);
			// The typed 100 shows as 100.5 on the confirmation, so a fee of 0.5 is added. The
			// source balance stays at 1970.00 until the payment is sent.
			Assert.Contains("amount TextView \"100.5 USD\"", screen);
			Assert.Contains("Payment successful", Do("type notes Lunch", "click proceedPayee"));
			screen = Do("click btn1");
			Assert.Contains("payment_destination_account EditText \"\"", screen);
			Assert.Contains("payment_payee TextView \"Select a payee\"", screen);
			// The accounts page shows 1970 - 100.5 = 1869.50 before any refresh, and the server
			// agrees after Refresh.
			Assert.Contains(usd + " | 1869.50 USD", Do("page 2"));
			Refresh(api);
			Assert.Equal(1869.5m, Balance(api, usd));

			// action_clear empties a typed amount as well.
			Assert.Contains("payment_amount EditText \"\"", Do("page 0", "type payment_amount 5", "menu action_clear"));
		}

		/// <summary>
		/// The footer adds a payee at the server and picks it; typing another destination drops it.
		/// </summary>
		[Fact]
		public void AddPayee_FromTheFooter_FillsTheDestination_AndAnotherDestinationResetsThePayee()
		{
			var api = Member(out var usd, out _, 2000m);
			var to = Account(SignUp(), AccountCurrency.Usd);
			Do("page 0", "touch payment_payee", "item listview 0", "type payeeName Bob", "type payeeAccount U9999999");
			// An account the server doesn't know is refused with a toast, and no payee is made.
			// The footer form stays open, so the next step only retypes the account.
			Assert.Contains("toast: Unknown account U9999999", Do("click addPayeeButton"));
			var screen = Do("type payeeAccount " + to, "type payeeEmail bob@example.com", "click addPayeeButton");
			Assert.Contains("payment_payee TextView \"Bob\"", screen);
			Assert.Contains("payment_destination_account EditText \"" + to + "\"", screen);
			// Typing a different destination, here the member's own account, sets the payee back
			// to Select a payee.
			Assert.Contains("payment_payee TextView \"Select a payee\"", Do("type payment_destination_account " + usd));
			Assert.Equal(to, Ok(Wait<PayeeList>(api.GetPayees)).Payees[0].Account);
		}

		[Fact]
		public void Payment_ToOnesOwnAccount_HasNoFee_OnTheScreenOrAtTheServer()
		{
			var api = Member(out var usd, out _, 2000m);
			// The second USD account is made at the server only, so menu action_update must bring
			// it into the app before Pay can target it.
			var own = Ok(Wait<CreatedAccount>(cb => api.AddAccount(AccountCurrency.Usd, cb))).NewAccount.AccountName;
			Do("menu action_update");
			// No fee is added here: 100 stays 100, unlike the 100.5 for another member's account.
			Assert.Contains("amount TextView \"100 USD\"", Pay(own, "100"));
			Do("click proceedPayee", "click btn1");
			Refresh(api);
			// After the transfer the server holds 1970 - 100 = 1870 on the source and 100 on the
			// new account.
			Assert.Equal((1870m, 100m), (Balance(api, usd), Balance(api, own)));
		}

		[Theory]
		[InlineData(false, "U1000001", "10", "The account number is not valid.")]
		[InlineData(true, "X12", "10", "The account number is not valid.")]
		[InlineData(true, "U1000001", "0", "Enter a valid amount.")]
		[InlineData(true, "E1000002", "10", "The payee account is in another currency.")]
		public void Payment_WithAHarmlessMistake_SaysSo_AndSendsNothing(bool source, string to, string amount, string toast)
		{
			var api = Member(out var usd, out _, 2000m);
			// With source true, Pay picks the first source account. With false, the spinner is
			// left alone, and the first case still expects the invalid-account toast.
			var screen = source ? Pay(to, amount)
				: Do("page 0", "type payment_destination_account " + to, "type payment_amount " + amount, "click payment_processing_button");
			Assert.Contains("toast: " + toast, screen);
			// Every mistake leaves the app on the main screen, and the server balance stays at
			// 1970.
			Assert.Contains("== MainNavigationActivity", screen);
			Refresh(api);
			Assert.Equal(1970m, Balance(api, usd));
		}

		[Fact]
		public void Payment_OverTheLimit_AsksTheCodeCard_RefusesLettersAndAWrongCode_AndTheRightOneSendsIt()
		{
			var api = Member(out var usd, out var card, 2000m);
			// 1500 is over the limit, so proceeding asks for a codeword of the code card instead
			// of sending.
			var screen = Pay(Account(SignUp(), AccountCurrency.Usd), "1500") + Do("click proceedPayee");
			Assert.Matches(@"codeword No\. \d+ of your code card to send a payment\.", screen);
			var codeword = Codeword(screen, card);
			// Nothing is sent while the code is asked: the balance is still 1970 and no
			// transaction has been added.
			Assert.Equal((1970m, 0), (Balance(Session(), usd), Session().AddTransactions));
			// Letters are refused before any code is checked.
			Assert.Contains("toast: Incorrect code card number", Do("type codecardnumber abcd", "click confirmcodecard"));
			// Putting 1 before the right code makes a wrong one, and the field is cleared for
			// another try.
			screen = Do("type codecardnumber 1" + codeword, "click confirmcodecard");
			Assert.Matches("toast: Wrong code for codeword", screen);
			Assert.Contains("codecardnumber EditText \"\"", screen);
			Assert.Contains("Payment successful", Do("type codecardnumber " + codeword, "click confirmcodecard"));
			// The right code sends the payment: 1970 - 1500 - 7.5 fee = 462.5, with one
			// transaction added.
			Assert.Equal((462.5m, 1), (Balance(Session(), usd), Session().AddTransactions));
			Refresh(api);
			Assert.Equal(462.5m, Balance(api, usd));
		}

		/// <summary>
		/// Funded after the page was made: Next reads the balance the update brought. The app's
		/// balances follow the exchange before any refresh.
		/// </summary>
		[Fact]
		public void Exchange_AtTheServersRate_ResetsThePage_AndTheBalancesFollow()
		{
			var api = Member(out var usd, out _);
			// Member gets no amount here, and the deposit comes afterwards, so the app needs
			// action_update to see the 2000.
			Deposit(api, usd, 2000m);
			Do("menu action_update");

			var screen = Do("page 1", "type exchangeAmount 100");
			// At the server's rate, 100 USD is 100 × 0.9259259259 = 92.59259259, shown rounded to
			// 92.59 EUR.
			Assert.Contains("equationText TextView \"1 USD = 0.9259259259 EUR\"", screen);
			Assert.Contains("exchangeAmountText1 TextView \"92.59 EUR\"", screen);
			screen = Do("click nextButton");
			Assert.Contains("== ConfirmExchangeActivity", screen);
			Assert.Contains("each_value TextView \"1970.00 USD\"", screen);
			Assert.Contains("The exchange is done.", Do("click proceedExchange"));
			var eur = Account(Session(), AccountCurrency.Eur);
			// The EUR balance is rounded to two places because it keeps the unrounded product. The
			// source falls by exactly 100, to 1870.
			Assert.Equal((1870m, 92.59m, 1), (Balance(Session(), usd), System.Math.Round(Balance(Session(), eur), 2), Session().AddTransactions));
			// Closing the success dialog empties the amount field.
			Assert.Contains("exchangeAmount EditText \"\"", Do("click btn1"));
			Assert.Contains(usd + " | 1870.00 USD | E", Do("page 2", "menu action_update"));
			Refresh(api);
			Assert.Equal(92.59m, System.Math.Round(Balance(api, eur), 2));
		}

		[Theory]
		[InlineData("", "Enter an amount.")]
		[InlineData("0", "The amount must be greater than zero.")]
		[InlineData("1970.01", "There is not enough money in the source wallet.")]
		public void Exchange_Next_RefusesAnEmptyZeroOrTooBigAmount(string amount, string toast)
		{
			Member(out _, out _, 2000m);
			// Each bad amount gives its toast at Next. 1970.01 is one cent over the 1970 balance.
			Assert.Contains("toast: " + toast, Do("page 1", "type exchangeAmount " + amount, "click nextButton"));
		}

		/// <summary>
		/// The member's app holds no Gold wallet here.
		/// </summary>
		[Theory]
		[InlineData(0, "toast: Select two different currencies.")]
		[InlineData(2, "toast: You have no wallet in the selected currency.")]
		public void Exchange_Currencies_RefuseTheSameTwiceOrOneWithoutAWallet(int second, string toast)
		{
			Member(out _, out _, 2000m);
			// Index 2 is dropped from the app's cached accounts only; the server still holds it.
			Session().User.Accounts.RemoveAt(2);
			// Second pick 0 repeats the first currency, and pick 2 has no wallet after the
			// removal. In both cases the picker stays open, since cancelExchangeButton is still on
			// screen.
			var screen = Do("page 1", "click firstCurrenciesButton", "pick secondPickerContainer " + second, "click cancelExchangeButton");
			Assert.Contains(toast, screen);
			Assert.Contains("cancelExchangeButton", screen);
		}

		[Fact]
		public void Exchange_OtherCurrencyAndWallet_OrSaysThereIsNoOtherWallet()
		{
			var api = Member(out _, out _, 2000m);
			var screen = Do("page 1", "click secondCurrenciesButton", "pick secondPickerContainer 2", "click cancelExchangeButton", "type exchangeAmount 100");
			// At the shown rate, 100 USD is 100 × 0.0004255319 = 0.04255319 Gold.
			Assert.Contains("equationText TextView \"1 USD = 0.0004255319 Gold\"", screen);
			Assert.Contains("exchangeAmountText1 TextView \"0.04255319 Gold\"", screen);
			// The member has exactly one wallet in that currency, so there is no other to pick.
			Assert.Contains("You have no other Gold wallet.", Do("click secondAccountsButton"));
			var own = Ok(Wait<CreatedAccount>(cb => api.AddAccount(AccountCurrency.Usd, cb))).NewAccount.AccountName;
			Do("click btn1", "page 2", "menu action_update", "page 1");
			// After action_update, the new USD account is the second row of the first account
			// list.
			Assert.Contains("firstAccountText TextView \"" + own + "\"", Do("click firstAccountsButton", "item listview 1"));
		}
	}
}
