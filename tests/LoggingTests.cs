using System;
using System.Collections.Generic;
using System.Linq;
using Calvalin.Logging;
using Xunit;

namespace BelroVex.Tests
{
	public class LoggingTests
	{
		private class Collected : ILogOutput
		{
			public readonly List<LogItem> Items = new List<LogItem>();

			public void Write(LogItem logItem)
			{
				Items.Add(logItem);
			}
		}

		private static Collected LogEach(LogLevel level, params Type[] typeConstrains)
		{
			var output = new Collected();
			var log = new Logger(new LogSettings { LogLevel = level, LogOutput = output, TypeConstrains = typeConstrains.Length == 0 ? null : typeConstrains });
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
			var debug = LogEach(LogLevel.Debug, typeof(LoggingTests)).Items.Single();
			Assert.Equal("debug 1", debug.Text);
			Assert.Equal(nameof(LogEach), debug.MethodName);

			var fatal = LogEach(LogLevel.All, typeof(string)).Items.Single();

			Assert.Equal(LogLevel.Fatal, fatal.Level);
			Assert.Equal(nameof(InvalidOperationException), fatal.Tag);
		}
	}
}
