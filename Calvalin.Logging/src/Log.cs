/*
 * Static entry point that forwards each call to one shared logger, created the first time the
 * class is used.
 */
using System;

namespace Calvalin.Logging
{
	public static class Log
	{
		#region Private Fields
		private static ILog DefaultLogger;
		#endregion

		static Log()
		{
			// Offset 1 skips the forwarding method here, so the logged caller is the code that
			// called Log. Settings are cloned now, so a later InitWith won't reach this logger.
			DefaultLogger = LogManager.Create(1);
		}

		#region Public Methods
		public static void Trace()
		{
			DefaultLogger.Trace();
		}

		public static void Debug(string text = "", params object[] opt)
		{
			DefaultLogger.Debug(text, opt);
		}

		public static void Error(string text = "", params object[] opt)
		{
			DefaultLogger.Error(text, opt);
		}

		public static void Fatal(Exception ex)
		{
			DefaultLogger.Fatal(ex);
		}
		#endregion
	}
}
