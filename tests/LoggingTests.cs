using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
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

		private class MemoryStorage : IErrorStorage
		{
			public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

			public string Load(string key)
			{
				string value;
				return Values.TryGetValue(key, out value) ? value : null;
			}

			public void Save(string key, string value)
			{
				Values[key] = value;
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

		[Fact]
		public void FatalThatCannotBeSentIsKeptAndSentAtTheNextStart()
		{
			var url = string.Format("http://127.0.0.1:{0}/", ServerFixture.FreePort());
			var storage = new MemoryStorage();
			var item = new LogItem(new LogSettings()) { Level = LogLevel.Fatal, Text = "boom" };

			new SimpleNetOutput(storage, url).Write(item);

			var kept = storage.Values.Values.Single();
			Assert.Equal(item.ToJson(), kept);

			using (var server = new HttpListener())
			{
				server.Prefixes.Add(url);
				server.Start();
				var request = server.GetContextAsync();
				new SimpleNetOutput(storage, url);
				Assert.True(request.Wait(5000));
				using (var reader = new StreamReader(request.Result.Request.InputStream))
				{
					Assert.Equal(kept, reader.ReadToEnd());
				}
				request.Result.Response.Close();
				SpinWait.SpinUntil(() => storage.Values.Values.Single() == null, 5000);
			}
			Assert.Null(storage.Values.Values.Single());
		}
	}
}
