/*
 * Drives the Deposit and Withdraw pages through the app shell and checks each flow both on the
 * app's session and on the server after Refresh. Most flows start with Open, which goes to a page,
 * taps a list item and selects the first account. The bank-wire amounts asserted carry a 1.5
 * percent fee: 75 on 5000, 1.5 on 100 and 22.50 on 1500. An e-voucher withdrawal shows a fee of 1
 * for every 100.
 */
using System.Text.RegularExpressions;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.TransferApiData;
using Calvalin.BelroVex.Common.Enums;
using Xunit;
using static BelroVex.Tests.ApiServiceTests;
using static BelroVex.Tests.AppShell;

namespace BelroVex.Tests
{
	/// <summary>
	/// Deposits and withdrawals from the Deposit (page 3) and Withdraw (page 4) pages, as a new member.
	/// </summary>
	public class TransferJobsTests
	{
		private static string Open(int page, int item)
		{
			// Returns only the screen after the account pick, so callers add Do steps for the
			// toast or result they check.
			return Do("page " + page, "click itemsList/" + item, "click transfer_account", "item listview 0");
		}

		[Fact]
		public void DepositCashTerminal_ShowsTheOrder_AndRefusesAnEmptyAmountOrPhone()
		{
			Member(out _, out _);
			// Submits with no amount typed.
			Assert.Contains("toast: Please enter an amount", Open(3, 0) + Do("click transfer_submit"));
			// An amount is typed now, but the phone is still empty.
			Assert.Contains("toast: This field cannot be empty", Do("type transfer_amount 100", "click transfer_submit"));

			var screen = Do("type cash_phone +15550100", "click transfer_submit");
			// Newlines inside the TextView show as backslash-n, hence the escaped pattern. The
			// pay-before time carries a UTC offset.
			Assert.Matches(@"Order No\. \d+\\nMinimum amount: 100\\nPay before: \d{4}/\d\d/\d\d \d\d:\d\d [+-]\d\d:\d\d""", screen);
		}

		[Fact]
		public void DepositBankWire_ShowsFeeAndExchangers_AndTheChosenOnesPlaceTheOrder()
		{
			var api = Member(out var usd, out _);
			Open(3, 1);
			// The bank country is list item 3 and the member's country is item 5.
			var screen = Do("type transfer_amount 5000", "click bank_country", "item listview 3", "click user_country", "item listview 5", "click transfer_submit");
			Assert.Contains("== BankWireStep2", screen);
			Assert.Contains("bankwire_fee TextView \"Fee: 75.00 USD\"", screen);
			// The primary exchanger must be chosen before the order can go.
			Assert.Contains("toast: Select the primary exchanger.", Do("click transfer_submit"));
			Assert.Contains("#1 Northgate Money (#2) Fee: 2 Max amount: 20000", Do("click primary_exchanger"));

			screen = Do("item listview 1", "click secondary_exchanger", "item listview 0", "click transfer_submit");
			Assert.Contains("Your bank wire order is placed.", screen);
			Assert.Contains("== MainNavigationActivity", Do("click btn1"));
			Refresh(api);
			// The server credits 5000 - 75 = 4925.
			Assert.Equal(4925m, Balance(api, usd));
		}

		[Fact]
		public void DepositEVoucher_ShowsItsAmount_AndCreditsAnAccountOfItsCurrency_AWrongCodeGivesTheServersMessage()
		{
			var giver = SignUp();
			var from = Account(giver, AccountCurrency.Usd);
			Deposit(giver, from, 1000m);
			// Another member funds a USD account and draws a 100 USD voucher from it, so this
			// member has a real voucher to deposit.
			var voucher = Ok(Wait<WithdrawedEVoucher>(cb => giver.WithdrawEVoucher(from, 100m, cb))).EVoucher;

			var api = Member(out var usd, out _);
			// The 1 put before the code makes it wrong, so the first activation fails.
			Do("page 3", "click itemsList/2", "type voucher_number " + voucher.Number, "type voucher_code 1" + voucher.Code);
			Assert.Contains("toast: Wrong e-voucher number or activation code", Do("click voucher_activate"));
			Assert.Contains("voucher_amount TextView \"100.00 USD\"", Do("type voucher_code " + voucher.Code, "click voucher_activate"));

			var accounts = Do("click transfer_account");
			// Only accounts in the voucher's currency are offered, at 0.00 USD because this member
			// is unfunded.
			Assert.Contains("#0 " + usd + " | 0.00 USD", accounts);
			Assert.DoesNotContain("EUR", accounts);
			Assert.Contains("The eVoucher is credited to your account.", Do("item listview 0", "click transfer_submit"));
			// The credit shows on the app's session at once, with one transaction added.
			Assert.Equal((100m, 1), (Balance(Session(), usd), Session().AddTransactions));
			Refresh(api);
			Assert.Equal(100m, Balance(api, usd));
		}

		/// <summary>The bank-wire withdrawal form filled in and sent: the exchangers' step.</summary>
		private static string WithdrawBankWire(string amount)
		{
			Open(4, 0);
			// Both countries are item 3. The bank name, SWIFT and account number are filled so the
			// form passes its checks.
			return Do("type transfer_amount " + amount, "click bank_country", "item listview 3", "click user_country", "item listview 3",
				"type bank_name First Bank", "type bank_swift FBNKUS33", "type bank_account 123456789", "click transfer_submit");
		}

		/// <summary>
		/// The fee comes on top of the amount, on the screen's balance as on the server's.
		/// </summary>
		[Fact]
		public void WithdrawBankWire_UnderTheLimitAtOnce_OverItAfterTheCodeCard_AndTheBalanceFallsByAmountAndFee()
		{
			var api = Member(out var usd, out var card, 3000m);
			WithdrawBankWire("100");
			Assert.Contains("Your bank wire order is placed.", Do("click primary_exchanger", "item listview 0", "click transfer_submit"));
			// 100 plus its 1.5 fee takes 101.5 from the balance, leaving 2853.5.
			Assert.Equal((2853.5m, 1), (Balance(Session(), usd), Session().AddTransactions));
			Do("click btn1");
			// 1500 is over the limit, and its fee is 22.50.
			Assert.Contains("Fee: 22.50 USD", WithdrawBankWire("1500"));

			var screen = Do("click primary_exchanger", "item listview 0", "click transfer_submit");
			Assert.Contains("of your code card to withdraw by bank wire.", screen);
			Assert.Contains("Your bank wire order is placed.", Do("type codecardnumber " + Codeword(screen, card), "click confirmcodecard"));
			Refresh(api);
			// 2853.5 - 1500 - 22.5 = 1331 on the server, and the Withdraw account picker shows the
			// same figure.
			Assert.Equal(1331m, Balance(api, usd));
			Assert.Contains(usd + " | 1331.00 USD", Do("click btn1", "page 4", "click itemsList/1", "click transfer_account"));
		}

		[Fact]
		public void WithdrawEVoucher_UnderTheLimitAtOnce_OverItAfterTheCodeCard_InTheList_AndAnotherMemberDepositsIt()
		{
			Member(out var usd, out var card, 3000m);
			Open(4, 1);
			// An amount over the balance is refused, and the toast names the account.
			Assert.Contains("toast: Not enough money on " + usd, Do("type transfer_amount 5000", "click transfer_submit"));
			Assert.Contains("voucher_result TextView \"Fee: 1\\neVoucher: Number: ", Do("type transfer_amount 100", "click transfer_submit"));
			// 100 and its fee of 1 take 101, leaving 2854.
			Assert.Equal((2854m, 1), (Balance(Session(), usd), Session().AddTransactions));

			var screen = Do("type transfer_amount 2000", "click transfer_submit");
			Assert.Contains("voucher_result TextView \"Fee: 20\\nCode card number: ", screen);
			var code = Codeword(screen, card);
			// Types a code that can never match the right one: 1111 when the right code is 0000,
			// otherwise 0000.
			screen = Do("type codecardnumber " + (code == "0000" ? "1111" : "0000"), "click confirmcodecard");
			Assert.Contains("toast: Wrong code for codeword", screen);
			Assert.Contains("codecardnumber EditText \"\"", screen);

			screen = Do("type codecardnumber " + code, "click confirmcodecard");
			// Captures the voucher number and code from the result text.
			var voucher = Regex.Match(screen, @"eVoucher: Number: (\d+) Code: (\d+)""");
			Assert.True(voucher.Success, screen);
			// The new voucher appears in the list with its 2000.00 USD value.
			Assert.Contains("| Number: " + voucher.Groups[1].Value + " Code: " + voucher.Groups[2].Value + " | 2000.00 USD", screen);
			// 2854 - 2000 - 20 leaves 834.
			Assert.Contains(usd + " | 834.00 USD", Do("click transfer_account"));

			var taker = SignUp();
			// A second member activates the voucher and credits the full 2000 to a USD account of
			// their own.
			Ok(Wait<EvoucherActivation>(cb => taker.DepositEvoucher(voucher.Groups[1].Value, voucher.Groups[2].Value, cb)));
			Ok(Wait<ApiResponse>(cb => taker.ConfirmDepositEvoucher(Account(taker, AccountCurrency.Usd), 2000m, cb)));
		}

		/// <summary>
		/// The Withdraw page's last item opens the same list through the same list fragment.
		/// </summary>
		[Fact]
		public void CertifiedPartners_AreListed_AndTheChosenOneOpensItsLink()
		{
			Member(out _, out _);
			var screen = Do("page 3", "click itemsList/3");
			Assert.Contains("== PartnersActivity", screen);
			Assert.Contains("#2 Silverline Trade", screen);
			// Choosing item 1 opens that partner's link.
			Assert.Contains("opened: https://northgate-money.example", Do("item PartnersListView 1"));
		}

		/// <summary>
		/// GetCountries hands no list at all when the download fails; a list it got is kept.
		/// </summary>
		[Fact]
		public void BankWireCountries_WithTheServerUnreachable_ShowNoConnection_AndComeOnTheNextPick_ThenFromTheCache()
		{
			Member(out _, out _);
			Open(4, 0);
			// The first pick, made offline, gives only the no-connection toast.
			var screen = Offline("click bank_country");
			Assert.Contains("toast: You don't have a connection to the Internet", screen);
			// Back online, the next pick loads the countries.
			Assert.Contains("#3 Canada", Do("click bank_country"));
			// Offline again, the list comes from what the earlier pick kept.
			Assert.Contains("#3 Canada", Offline("item listview 3", "back", "click itemsList/0", "click bank_country"));
		}
	}
}
