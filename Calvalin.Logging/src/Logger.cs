using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

#if __ANDROID__
using Android.Util;
#endif

namespace Calvalin.Logging
{
	public class Logger : ILog
	{
		#region Private Fields
		private LogSettings _settings;
		#endregion

		#region Constructors
		public Logger(LogSettings settings) : this(settings, 0)
		{
		}

		private int _traceOffset = 2;

		internal Logger(LogSettings settings, int traceOffset)
		{
			_traceOffset += traceOffset;
			_settings = settings;
		}
		#endregion

		#region Public Methods
		public void Trace()
		{
			InnerLog(LogLevel.Trace, "Trace", string.Empty);
		}

		public void Debug(string text = "", params object[] opt)
		{
			InnerLog(LogLevel.Debug, "Debug", text, opt);
		}

		public void Error(string text = "", params object[] opt)
		{
			InnerLog(LogLevel.Error, "Error", text, opt);
		}

		public void Fatal(Exception ex)
		{
			InnerLog(LogLevel.Fatal, ex.GetType().Name, ex.ToString());
		}
		#endregion

		#region Private Methods
		private void InnerLog(LogLevel logLevel, string tag, string text, params object[] opt)
		{
			if (_settings == null || _settings.LogOutput == null)
				return;

			if ((_settings.LogLevel & logLevel) != logLevel)
				return;

			var methodInfo = MethodInfo();
			var sourceType = methodInfo.DeclaringType;

			if (logLevel != LogLevel.Fatal
				&& _settings.TypeConstraints != null
				&& !_settings.TypeConstraints.Contains(sourceType))
				return;

			text = opt.Length == 0 ? text : string.Format(text, opt);
			
			var logItem = new LogItem(_settings) {
				SourceType = sourceType,
				Tag = tag,
				Text = text,
				MethodInfo = methodInfo,
				Level = logLevel,
				ThreadId = Thread.CurrentThread.ManagedThreadId
			};
			
			_settings.LogOutput.Write(logItem);
		}

		private MethodBase MethodInfo()
		{
			var stackTrace = new StackTrace();
			int counter = stackTrace.FrameCount - 1;
			for (int i = 0; i < stackTrace.FrameCount; i++)
			{
				MethodBase mi = stackTrace.GetFrame(i).GetMethod();
                if (mi.DeclaringType == typeof(Logger) && mi.Name == "InnerLog") {
					counter = i;
					break;
				}
			}
			counter = counter + _traceOffset >= stackTrace.FrameCount? counter : counter + _traceOffset;
			return stackTrace.GetFrame(counter).GetMethod();
		}
		#endregion
	}
}
