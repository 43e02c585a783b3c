/*
 * Tests the one-time-password screen, connection handling, logging and analytics through AppShell,
 * putting secrets into SecureStorage directly and fixing the server's clock where a known code is
 * wanted. Logging is checked in the logcat text AppShell collects and in the error reports the
 * server prints. One test starts the example app twice as separate processes, to see that a fatal
 * is kept on disk while the error server is down and is sent at the next start.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Android.App;
using BelroVex.UI;
using BelroVex.UI.Common;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.Enums;
using Calvalin.Logging;
using OtpNet;
using Xunit;
using static BelroVex.Tests.ApiServiceTests;

namespace BelroVex.Tests
{
	/// <summary>
	/// The one-time-password generator, connection state, logging with error reports, analytics.
	/// </summary>
	public class OtpAndLoggingJobsTests
	{
		private const string Secret = "JBFHX9CSUMMI2IFV";

		private static SecureStorage Storage()
		{
			// The same SecureStorage instance the app resolves, so the test reads and writes the
			// app's secret.
			return Container.Resolve<SecureStorage>();
		}

		/// <summary>How many rows the list's adapter holds, as the screen shows it.</summary>
		private static int Rows(string screen, string list)
		{
			// Reads N from a line such as list ListView rows a-b of N; parsing fails if the list
			// is not on the screen.
			return int.Parse(Regex.Match(screen, list + @" ListView rows \S+ of (\d+)").Groups[1].Value);
		}

		[Fact]
		public void PasswordGenerator_WithNoSecret_OffersOne_AScannedSecretIsKeptEncrypted_AndItsCodeIsShown()
		{
			AppShell.LogIn(out _);
			// The secret is removed, so the screen opens without one and hides the counter.
			Storage().ResetOtpSecret(Application.Context);

			var screen = AppShell.Do("click generatePasswordButton");
			Assert.Contains("CounterContainer LinearLayout (hidden)", screen);
			// scan feeds the secret as a scanned code, and touching the text field shows it.
			screen = AppShell.Do("click GenerateButton_", "scan " + Secret, "touch SecretCodeText_");
			Assert.Contains("SecretCodeText_ EditText \"" + Secret + "\"", screen);

			var totp = new Totp(Base32Encoding.ToBytes(Secret));
			// Codes for two seconds before the click and for just after it are both accepted, so a
			// 30-second step that ends during the click does not fail the test.
			var earliest = totp.ComputeTotp(DateTime.UtcNow.AddSeconds(-2));
			screen = AppShell.Do("click InitSecretButton_");

			Assert.Contains("== PasswordGeneratorActivity", screen);
			Assert.Contains(Regex.Match(screen, "PasswordView_ TextView \"(\\d{6})\"").Groups[1].Value, new[] { earliest, totp.ComputeTotp() });
			// The countdown to the next code lies between 1 and 30 seconds.
			Assert.InRange(int.Parse(Regex.Match(screen, "RemainingTimer_ TextView \"(\\d+)\"").Groups[1].Value), 1, 30);
			Assert.Contains("menu: InitOTPMenu_", screen);
			// The secret reads back through SecureStorage, while the prefs file does not hold it
			// as plain text.
			Assert.Equal(Secret, Storage().LoadOtpSecret(Application.Context));
			Assert.DoesNotContain(Secret, File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("BELROVEX_DATA"), "shared_prefs", "PM_SECRET.xml")));
		}

		[Fact]
		public void PasswordGenerator_ANewSecretFromItsMenuThatIsNotBase32_IsRefused_AndForgotten()
		{
			AppShell.LogIn(out _);
			Storage().StoreOtpSecret(Secret, Application.Context);
			// With a secret stored, the counter is shown; the line ends right after the layout
			// name, with no hidden mark.
			Assert.Contains("CounterContainer LinearLayout\n", AppShell.Do("click generatePasswordButton"));

			// A new secret that is not valid Base32 is typed in from the menu.
			var screen = AppShell.Do("menu InitOTPMenu_", "type SecretCodeText_ not base32!", "click InitSecretButton_");

			Assert.Contains("msg TextView \"" + PMApplication.GetString(Resource.String.InvalidFormatOFOTP) + "\"", screen);
			Assert.Contains("NoSecretView LinearLayout\n", screen);
			Assert.DoesNotContain("InitOTPMenu_", screen);
			// The refused secret is not kept and the one stored before is gone too, leaving no
			// secret and no menu entry.
			Assert.Null(Storage().LoadOtpSecret(Application.Context));
		}

		/// <summary>
		/// RFC 6238's SHA-1 secret at its time 1234567890, given as the server's time, with or
		/// without a comma and zone after it.
		/// </summary>
		[Theory]
		[InlineData(", UTC")]
		[InlineData("")]
		public void PasswordGenerator_ShowsTheKnownCode_ForAKnownSecretAtTheServersTime(string zone)
		{
			AppShell.LogIn(out _);
			Storage().StoreOtpSecret("GEZDGNBVGY3TQOJQGEZDGNBVGY3TQOJQ", Application.Context);
			// The server's clock is fixed and its zone suffix set, so the code depends only on the
			// secret and the server's time; both forms of the time text must parse.
			ServerFixture.Server.Clock = () => new DateTime(2009, 2, 13, 23, 31, 30, DateTimeKind.Utc);
			ServerFixture.Server.ClockZone = zone;
			try
			{
				Assert.Contains("PasswordView_ TextView \"005924\"", AppShell.Do("click generatePasswordButton"));
			}
			finally
			{
				// Clock and zone return to their usual values even on failure.
				ServerFixture.Server.Clock = () => DateTime.UtcNow;
				ServerFixture.Server.ClockZone = ", UTC";
			}
		}

		[Fact]
		public void ConnectionOff_StopsPagingOfTheHistory_AndOnResumesIt()
		{
			var api = SignUp(out var memberId, out _);
			var account = Account(api, AccountCurrency.Usd);
			// 25 deposits give 25 history entries, and the first screen shows 21 rows.
			for (var i = 0; i < 25; i++)
				Deposit(api, account, 10);
			Assert.Equal(21, Rows(AppShell.LogIn(memberId, "secret"), "activity_account_list"));

			AppShell.Do("net off");
			Assert.False(PMApplication.Connected);
			// With the connection off, scrolling twice loads nothing new.
			Assert.Equal(21, Rows(AppShell.Do("scroll activity_account_list", "scroll activity_account_list"), "activity_account_list"));

			AppShell.Do("net on");
			Assert.True(PMApplication.Connected);
			// Back on, the same scrolling loads the rest, up to 26 rows.
			Assert.Equal(26, Rows(AppShell.Do("scroll activity_account_list", "scroll activity_account_list"), "activity_account_list"));
		}

		[Fact]
		public void Logging_ReachesTheLogcatWithClassAndMethod_AndAnUnhandledExceptionIsPostedAsFatal()
		{
			var before = AppShell.Logcat().Length;
			AppShell.Start();
			Log.Error("wallet {0}", "error");
			// The exception thrown on the app's loop goes unhandled; it is shown as a crash,
			// logged at fatal level and posted as an error report.
			PMApplication.Post(() => throw new InvalidOperationException("wallet unhandled"));

			Assert.Contains("crash: System.InvalidOperationException: wallet unhandled", AppShell.Do("screen"));
			// Only what was written since this test began is searched.
			var written = AppShell.Logcat().Substring(before);
			Assert.Contains("V/Trace: ", written);
			Assert.Contains("[Trace: PMApplication] OnCreate() ", written);
			Assert.Contains("[Trace: LoginActivity] OnCreate", written);
			Assert.Contains("E/Error: ", written);
			Assert.Contains("[Error: OtpAndLoggingJobsTests] " + nameof(Logging_ReachesTheLogcatWithClassAndMethod_AndAnUnhandledExceptionIsPostedAsFatal) + "() wallet error", written);
			Assert.Contains("F/InvalidOperationException: ", written);
			// The report's Text begins like the exception's ToString, with type, message and the
			// first stack frame.
			var report = JsonDocument.Parse(ServerFixture.Printed("error ")).RootElement;
			Assert.Equal("InvalidOperationException", report.GetProperty("Tag").GetString());
			Assert.StartsWith("System.InvalidOperationException: wallet unhandled\n   at ", report.GetProperty("Text").GetString());
		}

		/// <summary>
		/// Two starts of the app in processes of their own, each in another folder: the first dies
		/// (its stored password cannot be decrypted) while the error-report server is down; the
		/// next posts the report as it was kept in the home folder, and the kept one is cleared.
		/// </summary>
		[Fact]
		public void Logging_AFatalWhileTheServerIsDown_IsKept_AndSentAtTheNextStart()
		{
			// Nothing listens on this port until later, so the first run cannot post its report.
			var port = ServerFixture.FreePort();
			var home = Path.Combine(Path.GetTempPath(), "belrovex-errors-" + port);
			Directory.CreateDirectory(Path.Combine(home, "first", "shared_prefs"));
			Directory.CreateDirectory(Path.Combine(home, "next"));
			// A stored password that is not a cipher makes the first start fail with
			// FormatException.
			File.WriteAllText(Path.Combine(home, "first", "shared_prefs", "PM_PASSWORD.xml"), "<map><string name=\"password\">not a cipher</string></map>");
			// Runs the example app with its data folder and both URLs set through the environment,
			// writes the commands and closes input, so the app sees where they end.
			Func<string, string, string> run = (folder, input) =>
			{
				var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "BelroVex.Example.dll"))
				{
					WorkingDirectory = Path.Combine(home, folder), RedirectStandardInput = true, RedirectStandardOutput = true,
				};
				start.Environment["HOME"] = home;
				start.Environment["BELROVEX_DATA"] = start.WorkingDirectory;
				start.Environment["BELROVEX_SERVER_URL"] = ServerFixture.Url;
				start.Environment["BELROVEX_ERRORS_URL"] = "http://127.0.0.1:" + port + "/Error/Add-Json";
				using (var app = Process.Start(start))
				{
					app.StandardInput.Write(input);
					app.StandardInput.Close();
					// Output is read to the end before waiting, so a full pipe cannot block the
					// child process.
					var output = app.StandardOutput.ReadToEnd();
					Assert.True(app.WaitForExit(30000));
					return output;
				}
			};

			var server = new WalletServer.Server();
			try
			{
				Assert.Contains("crash: System.FormatException", run("first", ""));
				// The kept report is a file in HOME, which both runs share, not in either data
				// folder.
				var kept = Directory.GetFiles(home, "Calvalin.Logging.SimpleNetOutput.LastError.*").Single();
				var record = File.ReadAllText(kept);
				Assert.StartsWith("{\"Tag\":\"FormatException\"", record);
				server.Start(port);
				// The second run waits a second and quits; meanwhile the kept report reaches the
				// server now running, printed with its line breaks as spaces, and the file is
				// emptied.
				Assert.Contains("== LoginActivity", run("next", "wait 1000\nquit\n"));
				lock (server.Printed)
					Assert.Contains("error " + record.Replace("\n", " "), server.Printed);
				Assert.Equal("", File.ReadAllText(kept));
			}
			finally
			{
				server.Stop();
				Directory.Delete(home, true);
			}
		}

		[Fact]
		public void Analytics_TracksFromTheStart_AndAPaymentLogsItsEventWithTheSourceAccount()
		{
			// The payee is another member's USD account.
			var payee = Account(SignUp(), AccountCurrency.Usd);
			var before = AppShell.Logcat().Length;
			AppShell.Member(out var account, out _, 100);

			var screen = AppShell.Do("page 0", "touch payment_account_source_spinner", "item listview 0", "type payment_destination_account " + payee,
				"type payment_amount 5", "click payment_processing_button", "click proceedPayee");

			Assert.Contains("msg TextView \"Payment successful\"", screen);
			var written = AppShell.Logcat().Substring(before);
			// Tracking is on from the splash screen, and the payment event names the source
			// account.
			Assert.Contains("I/AppsFlyer: tracking SplashScreenActivity", written);
			Assert.Contains("I/AppsFlyer: event Payment successful Account name=" + account, written);
		}
	}
}
