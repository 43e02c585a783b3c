/*
 * Tests the Calvalin logger: which items reach an output for given level flags and caller types,
 * and how SimpleNetOutput sends a fatal that comes while a kept report is still being resent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Calvalin.Logging;
using Xunit;

namespace BelroVex.Tests
{
	public class LoggingTests
	{
		/// <summary>
		/// Output that stores every item it is handed, in order.
		/// </summary>
		private class Collected : ILogOutput
		{
			public readonly List<LogItem> Items = new List<LogItem>();

			public void Write(LogItem logItem)
			{
				Items.Add(logItem);
			}
		}

		/// <summary>Holds one kept error report, whatever its key.</summary>
		private class Kept : IErrorStorage
		{
			public string Value;

			public string Load(string key)
			{
				return Value;
			}

			public void Save(string key, string value)
			{
				Value = value;
			}
		}

		/// <summary>
		/// Logs one item at each of four levels from this class; TypeConstraints stays null when no
		/// types are given, and then every level asked for passes.
		/// </summary>
		private static Collected LogEach(LogLevel level, params Type[] typeConstraints)
		{
			var output = new Collected();
			var log = new Logger(new LogSettings { LogLevel = level, LogOutput = output, TypeConstraints = typeConstraints.Length == 0 ? null : typeConstraints });
			log.Trace();
			log.Debug("debug {0}", 1);
			log.Error("error");
			log.Fatal(new InvalidOperationException("fatal"));
			return output;
		}

		[Fact]
		public void LevelSettingPassesOnlyItsLevels()
		{
			Assert.Equal(new[] { LogLevel.Error, LogLevel.Fatal }, LogEach(LogLevel.Error | LogLevel.Fatal).Items.Select(i => i.Level));
		}

		[Fact]
		public void TypeFilterPassesTheListedCallers_NamingTheMethod_AndDropsOthersButNeverFatal()
		{
			// Only the caller's type is checked, and MethodName names LogEach, the method that
			// called Debug, not the test.
			var debug = LogEach(LogLevel.Debug, typeof(LoggingTests)).Items.Single();
			Assert.Equal("debug 1", debug.Text);
			Assert.Equal(nameof(LogEach), debug.MethodName);

			// With no listed type matching, everything is dropped except the fatal, whose tag is
			// the exception's type name.
			var fatal = LogEach(LogLevel.All, typeof(string)).Items.Single();

			Assert.Equal(LogLevel.Fatal, fatal.Level);
			Assert.Equal(nameof(InvalidOperationException), fatal.Tag);
		}

		/// <summary>
		/// The server is held (its clock waits) while the kept report is being resent, and a fatal
		/// comes meanwhile.
		/// </summary>
		[Fact]
		public void AFatalLoggedWhileTheKeptReportIsResent_IsSentToo()
		{
			// A fresh query on each run tells this run's reports apart among the lines the server
			// printed.
			var errors = new Uri(new Uri(ServerFixture.Url), "/Error/Add-Json?" + Guid.NewGuid()).ToString();
			var held = new ManualResetEventSlim();
			// Any request that asks the server's clock blocks until held is set.
			ServerFixture.Server.Clock = () => { held.Wait(); return DateTime.UtcNow; };
			try
			{
				// Started without awaiting, so that a request is stuck on the clock; the sleep
				// gives it time to get there.
				new HttpClient().GetStringAsync(ServerFixture.Url + "user_get_time.asp");
				Thread.Sleep(200);
				// Kept hands back the same report for any key, so the new output has a kept report
				// to resend.
				var output = new SimpleNetOutput(new Kept { Value = "kept " + errors }, errors);
				// Releases the server after 300 ms, while the new fatal may already be on its way.
				Task.Delay(300).ContinueWith(_ => held.Set());

				output.Write(new LogItem(new LogSettings()) { Level = LogLevel.Fatal, Tag = "new", Text = errors });

				// The new fatal is printed, and within five seconds the kept report is printed as
				// well.
				Assert.Contains(errors, ServerFixture.Printed("error {\"Tag\":\"new\""));
				Assert.True(SpinWait.SpinUntil(() => { lock (ServerFixture.Server.Printed) return ServerFixture.Server.Printed.Contains("error kept " + errors); }, 5000));
			}
			finally
			{
				// Released again and the clock restored even when an assertion failed, so later
				// tests meet a normal server.
				held.Set();
				ServerFixture.Server.Clock = () => DateTime.UtcNow;
			}
		}
	}
}
