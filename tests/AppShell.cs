using System;
using System.IO;
using Android.App;
using BelroVex.UI;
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
			var screen = Do("type loginInput " + memberId, "type passInput " + password, "type eTxtCaptha " + Captcha(), "click loginButton");
			return screen.Contains("ConfirmPinCodes")
				? Do("type emailCode " + ServerFixture.Printed("pin " + memberId + " "), "click confirmPinCodesButton")
				: screen;
		}
	}
}
