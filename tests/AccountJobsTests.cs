/*
 * Drives the app's account page end to end against the in-memory wallet server, as a newly
 * signed-up member. Each test first sets up server state with direct API calls (sign-up, deposits,
 * payments, extra accounts). It then logs in through the app shell, sends screen commands with Do
 * and asserts on the text dump of the screen each command returns. Amounts in the assertions
 * follow the server's fees: 1.5% on bank wire deposits and 0.5% on payments to another member.
 */
using System;
using System.Reflection;
using System.Timers;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel.PaymentApiData;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.BelroVex.Common.Enums;
using Xunit;
using static BelroVex.Tests.ApiServiceTests;
using static BelroVex.Tests.AppShell;

namespace BelroVex.Tests
{
	/// <summary>
	/// The account page (page 2, where the home screen opens): accounts and history, Update and
	/// auto-update, add account, settings, as a new member.
	/// </summary>
	public class AccountJobsTests
	{
		[Fact]
		public void AccountPage_ListsAccountsAndHistoryNewestFirst_ScrollingLoadsTheRest_AndTheHeaderOpensThePasswordGenerator()
		{
			var api = SignUp(out var id, out _);
			var usd = Account(api, AccountCurrency.Usd);
			// Each deposit of 100 books +98.50 after the 1.5% bank wire fee, so 24 deposits give
			// 2364.00.
			for (var i = 0; i < 24; i++)
				Deposit(api, usd, 100m);
			// The payee is a second, fresh member, so the 0.5% fee applies: 10 plus 0.05 leaves
			// 2364.00 - 10.05 = 2353.95.
			Ok(Wait<SendPaymentResponse>(cb => api.SendPayment(usd, Account(SignUp(), AccountCurrency.Usd), 10m, 0m, "rent", cb)));

			var screen = LogIn(id, "secret");
			Assert.Contains("#0 " + usd + " | 2353.95 USD | E", screen);
			Assert.Contains("activity_account_list ListView rows 0-9 of 21", screen);
			// The server pages transactions newest first, so the payment made last is #1 and a
			// deposit is #2.
			Assert.Matches(@"#1 [^\n]*\| Payment to U\d+: rent \| " + usd + @" \| -10\.05 USD\n *#2 [^\n]*\| Bank wire deposit [^\n]*\| \+98\.50 USD", screen);

			Assert.Contains("== PasswordGeneratorActivity", Do("click generatePasswordButton"));
			Do("back");
			// Three scrolls are needed to page past the first rows and reach the older entries,
			// such as #25.
			screen = Do("scroll activity_account_list", "scroll activity_account_list", "scroll activity_account_list");
			Assert.Contains("of 26", screen);
			Assert.Contains("#25 ", screen);
		}

		[Fact]
		public void Update_ShowsFreshBalancesAndHistory_AndSaysNoConnectionWhenTheServerIsUnreachable()
		{
			var api = Member(out var usd, out _);
			Deposit(api, usd, 100m);

			var screen = Do("menu action_update");
			Assert.Contains("#0 " + usd + " | 98.50 USD", screen);
			Assert.Contains("| " + usd + " | +98.50 USD", screen);

			screen = Offline("menu action_update");
			Assert.Contains("toast: You don't have a connection to the Internet", screen);
			Assert.Contains("#0 " + usd + " | 98.50 USD", screen);
		}

		/// <summary>
		/// The minute is shortened to see the refresh come by itself.
		/// </summary>
		[Fact]
		public void AutoUpdate_RefreshesThePageWhileTheHomeScreenIsOpen_AndStopsWhenItCloses()
		{
			var api = Member(out var usd, out _);
			// The timer is private, so it is read through reflection from the logged-in session's
			// ApiService.
			var timer = (Timer)typeof(ApiService).GetField("_updateTimer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Session());
			Assert.True(timer.Enabled);
			Deposit(api, usd, 100m);
			string screen;
			// With a 300 ms interval, the one-second wait lets the refresh fire on its own at
			// least once.
			timer.Interval = 300;
			try
			{
				screen = Do("wait 1000");
			}
			finally
			{
				// This runs even when the wait throws, so the timer always goes back to its
				// one-minute interval.
				timer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
			}
			Assert.Contains("#0 " + usd + " | 98.50 USD", screen);
			Assert.Contains("| " + usd + " | +98.50 USD", screen);

			Assert.Contains("== LoginActivity", Do("menu actionLogout"));
			Assert.False(timer.Enabled);
		}

		[Fact]
		public void AddAccount_AsksForACurrency_CreatesTheChosenOne_AndTheServerRefusesPastTheAllowance()
		{
			var api = SignUp(out var id, out _);
			// The server allows three extra accounts, so these two leave one, as the dialog then
			// says.
			Ok(Wait<CreatedAccount>(cb => api.AddAccount(AccountCurrency.Usd, cb)));
			Ok(Wait<CreatedAccount>(cb => api.AddAccount(AccountCurrency.Eur, cb)));
			LogIn(id, "secret");

			Assert.Contains("You can open 1 more accounts", Do("click addAccountButton"));
			Assert.Contains("toast: Select an account type.", Do("click yes_ok"));
			// Row 2 is Gold, in the order Usd, Eur, Gold, Btc.
			var screen = Do("click accounts_list/2", "click yes_ok");
			Assert.Contains("== MainNavigationActivity", screen);
			Assert.Matches(@"E\d+ \| 0\.00 EUR \| G\d+ \| 0\.00 Gold \| Add account", screen);
			Refresh(api);
			// Four starting accounts plus the two from the API put the account added here at index
			// 6.
			Assert.Equal(AccountCurrency.Gold, api.User.Accounts[6].AccountCurrency);

			Assert.Contains("You can open 0 more accounts", Do("click addAccountButton"));
			// With no allowance left, the app still sends the request, and the server's refusal
			// shows as a toast while the add-account screen stays open.
			Assert.Contains("toast: No more accounts can be opened", Do("click accounts_list/0", "click yes_ok"));
			screen = Do("click yes_ok");
			Assert.Contains("toast: No more accounts can be opened", screen);
			Assert.Contains("== AddAccountActivity", screen);
		}

		[Fact]
		public void Settings_ShowsTheProfile_AndSavesTheChangedFields_WhichANewLoginShows()
		{
			LogIn(out var id);
			var screen = Do("menu action_settings");
			Assert.Contains("name EditText \"Ann Lee\"", screen);
			Assert.Contains("country EditText \"United States\"", screen);

			// Row 5 of the country list is France, because the server lists countries in code
			// order: Australia, Austria, Brazil, Canada, China, France.
			screen = Do("type city Paris", "click country", "item listview 5", "type password newpass", "type passwordRepeat newpass", "click saveButton");
			Assert.Contains("toast: Your profile is saved.", screen);
			Assert.Contains("== MainNavigationActivity", screen);

			LogIn(id, "newpass");
			screen = Do("menu action_settings");
			Assert.Contains("city EditText \"Paris\"", screen);
			Assert.Contains("country EditText \"France\"", screen);
			Assert.Contains("email EditText \"ann@example.com\"", screen);
		}

		[Theory]
		[InlineData("email", "ann@", "Incorrect e-mail address")]
		[InlineData("passwordRepeat", "other", "The passwords do not match.")]
		public void Settings_RefusesABadEmailOrUnequalPasswords(string field, string text, string message)
		{
			LogIn(out _);
			// Setting the new password first means that only the field under test makes the form
			// invalid, so a refused save stays on the settings screen.
			var screen = Do("menu action_settings", "type password newpass", "type " + field + " " + text, "click saveButton");
			Assert.Contains("toast: " + message, screen);
			Assert.Contains("== SettingsActivity", screen);
		}
	}
}
