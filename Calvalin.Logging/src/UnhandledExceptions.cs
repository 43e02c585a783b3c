using System;
#if __ANDROID__
using Android.Runtime;
#endif

namespace Calvalin.Logging
{
	public static class UnhandledExceptions
	{
		#region Private Fields
		static Exception lastError;
		#endregion

		public static void AutoLog()
		{
			Log.Trace();
			AppDomain.CurrentDomain.UnhandledException -= HandleUnhandledException;
			AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;
			AutoLogPartial();
		}

		static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Handle((Exception)e.ExceptionObject);
		}

		static void Handle(Exception ex)
		{
			if (ex != lastError)
			{
				Log.Fatal(ex);
				lastError = ex;
			}
		}
		
		#if __ANDROID__
		private static void AutoLogPartial()
		{
			AndroidEnvironment.UnhandledExceptionRaiser -= HandleUnhandledExceptionRaiser;
			AndroidEnvironment.UnhandledExceptionRaiser += HandleUnhandledExceptionRaiser;
		}

		private static void HandleUnhandledExceptionRaiser(object sender, global::Android.Runtime.RaiseThrowableEventArgs e)
		{
			Handle(e.Exception);
		}
		#endif
	}
}
