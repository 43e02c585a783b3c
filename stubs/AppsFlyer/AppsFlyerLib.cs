// Stand-in for the AppsFlyer analytics SDK that Com.Appsflyer binds (not rebuilt here):
// it logs the key and each tracked event with its values to the logcat, and sends nothing.
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Util;

namespace Com.Appsflyer
{
	public static class AppsFlyerLib
	{
		private const string Tag = "AppsFlyer";

		public static void SetAppsFlyerKey(string key)
		{
			Log.Info(Tag, "key " + key);
		}

		public static void SendTracking(Context context)
		{
			Log.Info(Tag, "tracking " + context.GetType().Name);
		}

		public static void TrackEvent(Context context, string eventName, IDictionary<string, Java.Lang.Object> values)
		{
			Log.Info(Tag, "event " + eventName + " " + string.Join(", ", values.Select(v => v.Key + "=" + v.Value)));
		}
	}
}
