// Stand-in for the Android host (Xamarin.Android's Mono.Android): Android.OS, Android.Util,
// Android.Net and Android.Preferences as the project calls them.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Android.Runtime;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
		internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

		public string GetString(string key)
		{
			object value;
			return Values.TryGetValue(key, out value) ? value as string : null;
		}
	}

	/// <summary>Posts onto the one main looper, from any thread.</summary>
	public class Handler : Java.Lang.Object
	{
		/// <summary>
		/// Every handler posts to the main looper; Android binds a handler to the looper of the
		/// thread that made it.
		/// </summary>
		public bool Post(Action action)
		{
			Host.Post(action, 0, this);
			return true;
		}

		public bool PostDelayed(Action action, long delayMillis)
		{
			Host.Post(action, delayMillis, this);
			return true;
		}

		public void RemoveCallbacks(Action action)
		{
			Host.RemoveCallbacks(this, action);
		}
	}

	/// <summary>The device is the host machine.</summary>
	public static class Build
	{
		/// <summary>
		/// Fixed brand; model and release come from the host machine, not from an Android build.
		/// </summary>
		public static readonly string Brand = "generic";
		public static readonly string Model = Environment.MachineName;

		public static class VERSION
		{
			public static readonly string Release = Environment.OSVersion.Version.ToString();
		}
	}
}

namespace Android.Util
{
	/// <summary>Writes to data/logcat.txt, one line per message line, as logcat prints them.</summary>
	public static class Log
	{
		private static readonly object Lock = new object();

		private static int Write(char level, string tag, string msg)
		{
			var text = string.Empty;
			foreach (var line in (msg ?? "").Split('\n'))
			{
				text += string.Format("{0:MM-dd HH:mm:ss.fff} {1,5} {2}/{3}: {4}\n", DateTime.Now, Environment.ProcessId, level, tag, line.TrimEnd('\r'));
			}
			lock (Lock)
			{
				File.AppendAllText(Path.Combine(Host.DataDir, "logcat.txt"), text);
			}
			return text.Length;
		}

		public static int Verbose(string tag, string msg) { return Write('V', tag, msg); }
		public static int Debug(string tag, string msg) { return Write('D', tag, msg); }
		public static int Info(string tag, string msg) { return Write('I', tag, msg); }
		public static int Error(string tag, string msg) { return Write('E', tag, msg); }
		public static int Wtf(string tag, string msg) { return Write('F', tag, msg); }
	}

	public interface IAttributeSet : IJavaObject
	{
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; }
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		private readonly string _text;

		private Uri(string text)
		{
			_text = text;
		}

		public static Uri Parse(string uriString)
		{
			return new Uri(uriString);
		}

		public override string ToString()
		{
			return _text;
		}
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";
		public const string ExtraNoConnectivity = "noConnectivity";
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static ISharedPreferences GetDefaultSharedPreferences(Context context)
		{
			return context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
		}
	}
}
