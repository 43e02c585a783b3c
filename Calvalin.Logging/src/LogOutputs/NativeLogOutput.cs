/*
 * Writes each log item to the Android system log, choosing the log call by the item's level.
 */
using System;
using System.Collections.Generic;
using Android.Util;
using Java.Lang;
using AndroidLog = Android.Util.Log;

namespace Calvalin.Logging.LogOutputs
{
	public class NativeLogOutput : ILogOutput
	{
		#region Private Fields
		private readonly Dictionary<LogLevel, Func<string, string, int>> _logActions;
		#endregion

		#region Constructor
		public NativeLogOutput()
		{
			// There is one entry per single level, so a combined value such as All has no entry
			// and Write drops it.
			_logActions = new Dictionary<LogLevel, Func<string, string, int>>
			{
				{LogLevel.Trace, AndroidLog.Verbose},
				{LogLevel.Debug, AndroidLog.Debug},
				{LogLevel.Error, AndroidLog.Error},
				{LogLevel.Fatal, AndroidLog.Wtf}
			};
		}
		#endregion

		#region ILogOutput implementation
		public void Write(LogItem logItem)
		{
			Func<string, string, int> logFunc;
			if (_logActions.TryGetValue(logItem.Level, out logFunc))
			{
				try
				{
					// A Java Throwable raised while writing is swallowed, so it doesn't reach the
					// caller.
					logFunc(logItem.Tag, logItem.ToString());
				}
				catch (Throwable)
				{
				}
			}
		}
		#endregion
	}
}
