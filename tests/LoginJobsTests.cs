/*
 * Tests the login and sign-up flows through AppShell, which runs the app, takes commands such as
 * click, type and item, and returns the screen as text. Effects at the server are checked through
 * the lines it printed, and the stored session through Session(). An unchanged count of printed
 * lines shows that a refused form sent nothing, while WithSid replays a session id from a second
 * ApiService to see whether the server still honours it.
 */
using System.Globalization;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.ExchangeApiData;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.BelroVex.Common.Enums;
using Xunit;
using static BelroVex.Tests.AppShell;

namespace BelroVex.Tests
{
	/// <summary>
	/// Start, sign-up, language, login with captcha and PIN, remembered password, logout, saved and
	/// expired session, through the app in the host shell.
	/// </summary>
	public class LoginJobsTests
	{
		private static int PrintedCount()
		{
			// Printed is shared with the server's threads, so it is read under its lock.
			lock (ServerFixture.Server.Printed)
				return ServerFixture.Server.Printed.Count;
		}

		/// <summary>A request made with sid, as a second client holding it would make it.</summary>
		private static ApiService WithSid(string sid)
		{
			var api = new ApiService("a.1.1");
			// Only the sid is set, so requests go out in that session without logging in.
			api.SetLoginProcess(new LoginProcess { Sid = sid });
			return api;
		}

		/// <summary>The sign-up form filled in without mistakes, captcha X.</summary>
		private static string FillSignUp()
		{
			AppShell.Start();
			// Every field is filled in; the captcha X is only a placeholder, which the tests
			// overwrite or which a refused form never sends.
			return AppShell.Do("click signupButton", "type name Ann", "type city Oslo", "click country", "item listview 1", "type zipPostal 1234",
				"type email ann@example.com", "click accountType", "item listview 0", "type password secret1", "type passwordRepeat secret1", "type eTxtCaptha X");
		}

		[Fact]
		public void SignUp_WithAWrongCaptchaThenTheRightOne_MakesTheMember_AndReturnsToLogin()
		{
			Assert.Contains("country EditText \"Austria\"", FillSignUp());
			// The captcha shown on the form, as the server printed it.
			var captcha = ServerFixture.Printed("captcha ");

			var screen = AppShell.Do("type eTxtCaptha WRONG", "click commitButton");
			Assert.Contains("toast: Wrong captcha", screen);
			// A refused captcha makes the app fetch a new one, so the printed captcha changes.
			Assert.NotEqual(captcha, ServerFixture.Printed("captcha "));

			screen = AppShell.Do("type eTxtCaptha " + AppShell.Captcha(), "click commitButton");
			Assert.Contains("You have signed up", screen);
			var memberId = ServerFixture.Printed("member ");
			// btn1 on the success screen leads back to login.
			Assert.Contains("== LoginActivity", AppShell.Do("click btn1"));

			Assert.Contains("== MainNavigationActivity", AppShell.LogIn(memberId, "secret1"));
			// The member's country is the one picked from the list at sign-up.
			Assert.Equal(40, Session().User.Country);
		}

		[Theory]
		[InlineData("type passwordRepeat secret2", "The passwords do not match.")]
		[InlineData("type city", "This field cannot be empty")]
		[InlineData("type eTxtCaptha", "Enter the code from the image.")]
		public void SignUp_RefusesAMistake_WithItsMessage_AndSendsNothing(string mistake, string message)
		{
			FillSignUp();
			// The count taken here must still hold after submitting, so the refused form printed
			// nothing at the server.
			var printed = PrintedCount();

			var screen = AppShell.Do(mistake, "click commitButton");

			Assert.Contains("toast: " + message, screen);
			Assert.Contains("== SignUpActivity", screen);
			Assert.Equal(printed, PrintedCount());
		}

		[Fact]
		public void Language_ChosenOnSignUp_RebuildsIt_AndTheLoginScreenUsesItAtTheNextStart()
		{
			var culture = CultureInfo.CurrentCulture;
			var uiCulture = CultureInfo.CurrentUICulture;
			try
			{
				AppShell.Start();
				// The language list shows rows 0 to 9 of 23.
				Assert.Contains("rows 0-9 of 23", AppShell.Do("click signupButton", "click language"));

				// Choosing row 12 switches the form to that language at once and right-aligns the
				// text fields.
				var screen = AppShell.Do("item listview 12");
				Assert.Contains("language EditText \"العربية\"", screen);
				Assert.Contains("password EditText \"\" hint \"Password*\" (right-aligned)", screen);
				Assert.Contains("progressBar ProgressBar (hidden)", screen);

				// A new start keeps the chosen language for the login screen.
				screen = AppShell.Start();
				Assert.Contains("loginInput EditText \"\" hint \"Member ID\" (right-aligned)", screen);
				Assert.Contains("passInput EditText \"\" hint \"Password\" (right-aligned)", screen);
			}
			finally
			{
				// Row 0 is chosen again and both cultures are restored even on failure, so later
				// tests run as before.
				AppShell.Start();
				AppShell.Do("click signupButton", "click language", "item listview 0");
				CultureInfo.CurrentCulture = culture;
				CultureInfo.CurrentUICulture = uiCulture;
			}
			// After the reset the login screen is no longer right-aligned.
			Assert.DoesNotContain("(right-aligned)", AppShell.Start());
		}

		[Fact]
		public void LogIn_FromANewDevice_RefusesAWrongPin_AndTheRightOneOpensTheAccountPage()
		{
			// SignUp logged in under its own device name, so the app's device is new to the server
			// and the PIN screen follows.
			ApiServiceTests.SignUp(out var memberId, out _);
			AppShell.Start();
			var screen = AppShell.SubmitLogin(memberId, "secret");
			Assert.Contains("== ConfirmPinCodes", screen);

			// A wrong PIN keeps the PIN screen open.
			screen = AppShell.Do("type emailCode x", "click confirmPinCodesButton");
			Assert.Contains("toast: Wrong e-mail PIN code", screen);
			Assert.Contains("== ConfirmPinCodes", screen);

			screen = AppShell.Pin(memberId);
			Assert.Contains("== MainNavigationActivity", screen);
			Assert.Contains("[ACCOUNT]", screen);
			// A successful login is logged as an analytics event carrying the member id.
			Assert.Contains("I/AppsFlyer: event Login MemberId=" + memberId, AppShell.Logcat());
		}

		[Theory]
		[InlineData("12a4", true, "Member ID must contain only digits")]
		[InlineData("1234", false, "Enter the code from the image.")]
		public void LogIn_RefusesAMistake_WithItsMessage_AndSendsNothing(string memberId, bool captcha, string message)
		{
			AppShell.Start();
			var printed = PrintedCount();

			// The first row has a member id with a letter, which is refused by its digit check;
			// the second a valid id and an empty captcha, passed as an empty string.
			var screen = AppShell.SubmitLogin(memberId, "secret", captcha ? null : "");

			Assert.Contains(message, screen);
			Assert.Contains("== LoginActivity", screen);
			Assert.Equal(printed, PrintedCount());
		}

		[Fact]
		public void LogIn_WithAWrongPassword_ShowsTheServersMessage_ClearsThePassword_AndLoadsANewCaptcha()
		{
			ApiServiceTests.SignUp(out var memberId, out _);
			AppShell.Start();
			var captcha = ServerFixture.Printed("captcha ");

			// The server refuses the wrong password and its message is shown; the password field
			// is emptied and a new captcha printed.
			var screen = AppShell.SubmitLogin(memberId, "wrong1");

			Assert.Contains("toast: Wrong member ID or password", screen);
			Assert.Contains("passInput EditText \"\" hint", screen);
			Assert.NotEqual(captcha, ServerFixture.Printed("captcha "));
		}

		[Fact]
		public void LogIn_AfterACaptchaRefreshThatFailed_StillSendsTheShownCaptcha()
		{
			ApiServiceTests.SignUp(out var memberId, out _);
			AppShell.Start();
			// The captcha is read before the refresh, which fails offline and leaves this one on
			// screen; submitting it still reaches the PIN step.
			var captcha = Captcha();
			Offline("click ibtnRefresh");

			Assert.Contains("== ConfirmPinCodes", SubmitLogin(memberId, "secret", captcha));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void RememberPassword_ThroughThePinScreen_DecidesWhatTheNextStartFillsIn(bool remember)
		{
			ApiServiceTests.SignUp(out var memberId, out _);
			var screen = AppShell.Start();
			// The checkbox is clicked only when its state differs from the one wanted.
			if (screen.Contains("[x]") != remember)
				AppShell.Do("click rememberPasswordCheckbox");
			AppShell.SubmitLogin(memberId, "secret");
			Assert.Contains("== MainNavigationActivity", AppShell.Pin(memberId));

			screen = AppShell.Start();
			// When remembered, the member id and password are both filled in at the next start;
			// otherwise both fields are empty.
			Assert.Contains(remember ? "loginInput EditText \"" + memberId + "\"" : "loginInput EditText \"\" hint", screen);
			Assert.Contains(remember ? "passInput EditText \"secret\"" : "passInput EditText \"\" hint", screen);
		}

		[Theory]
		[InlineData("menu actionLogout")]
		[InlineData("back|click btn1")]
		public void LogOut_EndsTheSessionAtTheServer_WipesTheSavedOne_AndShowsLogin(string commands)
		{
			AppShell.LogIn(out _);
			var sid = Session().LoginProcess.Sid;

			// Both the logout menu and back followed by btn1 on the dialog return to login.
			Assert.Contains("== LoginActivity", AppShell.Do(commands.Split('|')));

			// The server no longer honours the old sid, and after a restart no saved session is
			// left.
			Assert.Equal(ResponseStatus.SessionExpired, ApiServiceTests.Wait<ExchangeRatesData>(WithSid(sid).GetRates).Status);
			AppShell.Start();
			Assert.Null(Session().LoginProcess);
		}

		[Fact]
		public void BackOnTheHomeScreen_BackAgainStays_AndCloseApplicationClosesEveryScreen()
		{
			AppShell.LogIn(out _);
			// Back on the home screen opens a dialog offering to close the application.
			Assert.Contains("btn2 Button \"Close application\"", AppShell.Do("back"));

			// A second back dismisses the dialog and stays on the home screen.
			var screen = AppShell.Do("back");
			Assert.Contains("== MainNavigationActivity", screen);
			Assert.DoesNotContain("-- dialog", screen);

			// Back again, then btn2, ends the app with no activity left.
			Assert.Contains("(no activity: the app has closed)", AppShell.Do("back", "click btn2"));
		}

		[Fact]
		public void SavedSession_IsRestoredIntoApiService_AtTheNextStart()
		{
			AppShell.LogIn(out _);
			var sid = Session().LoginProcess.Sid;

			// A restart without logging out loads the saved sid back into ApiService.
			AppShell.Start();

			Assert.Equal(sid, Session().LoginProcess.Sid);
		}

		[Fact]
		public void ExpiredSession_EndsTheSession_AndReturnsToLogin()
		{
			AppShell.LogIn(out _);
			// Another client logs out the same sid at the server, so the app's next request meets
			// an expired session.
			ApiServiceTests.Wait<ApiResponse>(WithSid(Session().LoginProcess.Sid).Logout);

			// The request made for page 5 ends in the expired-session toast and a return to login.
			var screen = AppShell.Do("page 5");

			Assert.Contains("toast: Session expired", screen);
			Assert.Contains("== LoginActivity", screen);
			AppShell.Start();
			Assert.Null(Session().LoginProcess);
		}
	}
}
