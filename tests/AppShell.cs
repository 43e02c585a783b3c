using System;
using System.IO;
using System.Text.RegularExpressions;
using Android.App;
using BelroVex.UI.Dialogs;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.Enums;
using Xunit;

// The app lives in static state of the host stand-in, and the tests read the server's last printed
// lines: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelroVex.Tests
{
	/// <summary>
	/// Drives the app in this process as a person at the host shell does.
	/// </summary>
	public static class AppShell
	{
		/// <summary>
		/// Starts the app as start.sh does (the example's entry point) with stdin at its end, and
		/// returns the first screen it printed.
		/// </summary>
		public static string Start()
		{
			// As in a new process, no selection list of the last start counts as open.
			typeof(SelectionDialog).GetProperty(nameof(SelectionDialog.IsShowing)).SetValue(null, false);
			var output = new StringWriter();
			var stdin = Console.In;
			var stdout = Console.Out;
			Console.SetIn(new StringReader(""));
			Console.SetOut(output);
			try
			{
				System.Reflection.Assembly.Load("BelroVex.Example").EntryPoint.Invoke(null, null);
			}
			finally
			{
				Console.SetIn(stdin);
				Console.SetOut(stdout);
			}
			return output.ToString();
		}

		/// <summary>The app's own ApiService.</summary>
		public static ApiService Session()
		{
			return Container.Resolve<ApiService>();
		}

		public static string Do(params string[] commands)
		{
			var screen = "";
			foreach (var command in commands)
			{
				screen = HostShell.Execute(command);
			}
			return screen;
		}

		/// <summary>The text of the captcha the server printed last.</summary>
		public static string Captcha()
		{
			return ServerFixture.Printed("captcha ").Split(' ')[1];
		}

		/// <summary>Fills in the login screen (with the captcha shown, unless given) and presses Log in.</summary>
		public static string SubmitLogin(string memberId, string password, string captcha = null)
		{
			return Do("type loginInput " + memberId, "type passInput " + password, "type eTxtCaptha " + (captcha ?? Captcha()), "click loginButton");
		}

		/// <summary>Enters the PIN the server printed for memberId on the PIN screen.</summary>
		public static string Pin(string memberId)
		{
			return Do("type emailCode " + ServerFixture.Printed("pin " + memberId + " "), "click confirmPinCodesButton");
		}

		/// <summary>
		/// A new member made through ApiService, logged in through the login screen (with the PIN
		/// screen of a new device); the app shows the home screen.
		/// </summary>
		public static string LogIn(out string memberId)
		{
			ApiServiceTests.SignUp(out memberId, out _);
			return LogIn(memberId, "secret");
		}

		public static string LogIn(string memberId, string password)
		{
			Start();
			var screen = SubmitLogin(memberId, password);
			return screen.Contains("ConfirmPinCodes") ? Pin(memberId) : screen;
		}

		/// <summary>
		/// A new member with its USD account funded by a bank wire of deposit, logged in through the
		/// app; the returned service is the member's own second session, for the server's side.
		/// </summary>
		public static ApiService Member(out string usd, out string[] card, decimal deposit = 0)
		{
			var api = ApiServiceTests.SignUp(out var id, out card);
			usd = ApiServiceTests.Account(api, AccountCurrency.Usd);
			if (deposit > 0)
				ApiServiceTests.Deposit(api, usd, deposit);
			LogIn(id, "secret");
			return api;
		}

		/// <summary>Runs commands while the server is stopped, and returns the last screen.</summary>
		public static string Offline(params string[] commands)
		{
			ServerFixture.Server.Stop();
			try
			{
				return Do(commands);
			}
			finally
			{
				ServerFixture.Server.Start(new Uri(ServerFixture.Url).Port);
			}
		}

		/// <summary>The code of the code card that the screen asks for.</summary>
		public static string Codeword(string screen, string[] card)
		{
			return card[int.Parse(Regex.Match(screen, @"codeword No\. (\d+)").Groups[1].Value) - 1];
		}

		public static string Logcat()
		{
			var path = Path.Combine(Environment.GetEnvironmentVariable("BELROVEX_DATA"), "logcat.txt");
			return File.Exists(path) ? File.ReadAllText(path) : "";
		}
	}
}
