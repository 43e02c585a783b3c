// Stand-in for the Android host (Xamarin.Android's Mono.Android): Android.Content - contexts,
// intents, broadcasts, shared preferences (files in the data folder), the package manager (from the
// app's AndroidManifest.xml) and resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string InputMethodService = "input_method";

		public Resources Resources { get { return Resources.Shared; } }

		public PackageManager PackageManager { get { return PackageManager.Instance; } }

		public string PackageName { get { return Host.PackageName; } }

		public ContentResolver ContentResolver { get { return ContentResolver.Instance; } }

		public string GetString(int resId)
		{
			return Resources.GetString(resId);
		}

		public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			return SharedPreferences.Open(name);
		}

		public void StartActivity(Intent intent)
		{
			// Android requires FLAG_ACTIVITY_NEW_TASK when starting from a non-activity context;
			// this stub does not check, and passes no caller.
			ActivityStack.Start(intent, this as Activity, null, -1);
		}

		public void StartActivity(Type type)
		{
			StartActivity(new Intent(this, type));
		}

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (BroadcastReceiver.Registered)
			{
				BroadcastReceiver.Registered.Add(Tuple.Create(receiver, filter, this));
			}
			// Always null, and nothing is delivered at registration; Android returns the current
			// sticky intent matching the filter, if any, and also sends it to the receiver.
			return null;
		}

		public void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (BroadcastReceiver.Registered)
			{
				// An unknown receiver is ignored; Android throws IllegalArgumentException for it.
				BroadcastReceiver.Registered.RemoveAll(r => r.Item1 == receiver);
			}
		}

		public Java.Lang.Object GetSystemService(string name)
		{
			return name == InputMethodService ? new Android.Views.InputMethods.InputMethodManager() : null;
		}
	}

	public class ContentResolver : Java.Lang.Object
	{
		internal static readonly ContentResolver Instance = new ContentResolver();
	}

	public class ContextWrapper : Context
	{
		/// <summary>
		/// Returns the object itself; Android returns the context it wraps.
		/// </summary>
		public Context BaseContext { get { return this; } }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		internal static readonly List<Tuple<BroadcastReceiver, IntentFilter, Context>> Registered = new List<Tuple<BroadcastReceiver, IntentFilter, Context>>();

		public abstract void OnReceive(Context context, Intent intent);

		/// <summary>Delivers the intent on the main looper to every receiver whose filter has its action.</summary>
		internal static void Send(Intent intent)
		{
			lock (Registered)
			{
				foreach (var r in Registered.Where(r => r.Item2.Actions.Contains(intent.Action)).ToList())
				{
					Host.Post(() => r.Item1.OnReceive(r.Item3, intent));
				}
			}
		}
	}

	public class IntentFilter : Java.Lang.Object
	{
		internal readonly List<string> Actions = new List<string>();

		public IntentFilter(string action)
		{
			Actions.Add(action);
		}
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";

		private Bundle _extras;

		public Intent(string action)
		{
			Action = action;
		}

		public Intent(string action, Android.Net.Uri uri) : this(action)
		{
			Data = uri;
		}

		public Intent(Context packageContext, Type type)
		{
			Component = type;
		}

		public string Action { get; private set; }
		public Android.Net.Uri Data { get; private set; }
		internal Type Component { get; private set; }
		public Bundle Extras { get { return _extras; } }

		private Intent Put(string name, object value)
		{
			(_extras = _extras ?? new Bundle()).Values[name] = value;
			return this;
		}

		public Intent PutExtra(string name, string value) { return Put(name, value); }
		public Intent PutExtra(string name, bool value) { return Put(name, value); }

		public string GetStringExtra(string name)
		{
			return _extras == null ? null : _extras.GetString(name);
		}

		public bool GetBooleanExtra(string name, bool defaultValue)
		{
			object value;
			return _extras != null && _extras.Values.TryGetValue(name, out value) && value is bool ? (bool)value : defaultValue;
		}
	}

	public enum FileCreationMode
	{
		Private = 0
	}

	public interface ISharedPreferences : IJavaObject
	{
		string GetString(string key, string defValue);
		ISharedPreferencesEditor Edit();
	}

	public interface ISharedPreferencesEditor : IJavaObject
	{
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Clear();
		bool Commit();
	}

	/// <summary>One file per name, data/shared_prefs/NAME.xml, written as Android writes it.</summary>
	internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		private static readonly Dictionary<string, SharedPreferences> Opened = new Dictionary<string, SharedPreferences>();
		private readonly string _file;
		private readonly Dictionary<string, string> _values;

		private SharedPreferences(string file)
		{
			_file = file;
			// Only string entries are read, so entries of other types in an existing file are not
			// kept when Commit rewrites it; Android keeps all types.
			_values = File.Exists(file)
				? XElement.Load(file).Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
				: new Dictionary<string, string>();
		}

		public static SharedPreferences Open(string name)
		{
			lock (Opened)
			{
				var file = Path.Combine(Host.DataDir, "shared_prefs", name + ".xml");
				SharedPreferences preferences;
				if (!Opened.TryGetValue(file, out preferences))
				{
					Opened[file] = preferences = new SharedPreferences(file);
				}
				return preferences;
			}
		}

		public string GetString(string key, string defValue)
		{
			lock (_values)
			{
				string value;
				return _values.TryGetValue(key, out value) ? value : defValue;
			}
		}

		public ISharedPreferencesEditor Edit()
		{
			return new Editor(this);
		}

		private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			private readonly SharedPreferences _owner;
			private readonly Dictionary<string, string> _changes = new Dictionary<string, string>();
			private bool _clear;

			public Editor(SharedPreferences owner)
			{
				_owner = owner;
			}

			/// <summary>A null value removes the key.</summary>
			public ISharedPreferencesEditor PutString(string key, string value)
			{
				_changes[key] = value;
				return this;
			}

			public ISharedPreferencesEditor Clear()
			{
				_clear = true;
				return this;
			}

			/// <summary>Clear goes first, then the puts, whatever order they were called in.</summary>
			public bool Commit()
			{
				var values = _owner._values;
				lock (values)
				{
					if (_clear)
					{
						values.Clear();
					}
					foreach (var change in _changes)
					{
						if (change.Value == null)
						{
							values.Remove(change.Key);
						}
						else
						{
							values[change.Key] = change.Value;
						}
					}
					Directory.CreateDirectory(Path.GetDirectoryName(_owner._file));
					new XElement("map", values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value))).Save(_owner._file);
				}
				// Always true; a failed write throws rather than returning false as Android's
				// commit does.
				return true;
			}
		}
	}
}

namespace Android.Content.PM
{
	public enum PackageInfoFlags
	{
		MetaData = 128
	}

	public enum ScreenOrientation
	{
		Landscape = 0,
		Portrait = 1,
		Nosensor = 5
	}

	public enum LaunchMode
	{
		SingleTask = 2
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string VersionName { get; internal set; }
	}

	/// <summary>Knows one package: the app's, as its AndroidManifest.xml describes it.</summary>
	public class PackageManager : Java.Lang.Object
	{
		internal static readonly PackageManager Instance = new PackageManager();

		public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			// Package name and flags are ignored, so any name gets the app's own version; Android
			// throws NameNotFoundException for an unknown package.
			return new PackageInfo
			{
				VersionName = (string)Host.Manifest.Attribute(XName.Get("versionName", "http://schemas.android.com/apk/res/android"))
			};
		}
	}
}

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object
	{
		public Java.Util.Locale Locale { get; set; }
	}

	/// <summary>The app's resources: one set for the whole app, as every context shares the package's.</summary>
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Shared = new Resources();
		private static Resources _system;

		private Resources()
		{
			Configuration = new Configuration { Locale = Java.Util.Locale.Default };
			// Width is fixed at 720 pixels.
			DisplayMetrics = new Android.Util.DisplayMetrics { WidthPixels = 720 };
		}

		public static Resources System { get { return _system ?? (_system = new Resources()); } }

		public Configuration Configuration { get; private set; }

		public Android.Util.DisplayMetrics DisplayMetrics { get; private set; }

		public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics)
		{
			// Only the locale is copied; the metrics argument is ignored.
			Configuration.Locale = config.Locale;
		}

		public string GetString(int id)
		{
			return Host.String(id);
		}

		public Android.Graphics.Color GetColor(int id)
		{
			return Host.Color(id);
		}

		/// <summary>A drawable file NAME.9.png is a nine-patch.</summary>
		public Android.Graphics.Drawables.Drawable GetDrawable(int id)
		{
			return Host.ResourceFile("drawable", id).EndsWith(".9.png") ? new Android.Graphics.Drawables.NinePatchDrawable() : new Android.Graphics.Drawables.Drawable();
		}

		internal byte[] ReadDrawable(int id)
		{
			return File.ReadAllBytes(Host.ResourceFile("drawable", id));
		}
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public static class Secure
		{
			public const string AndroidId = "android_id";

			/// <summary>The device's id is made at its first start and kept in data/android_id.</summary>
			public static string GetString(Android.Content.ContentResolver resolver, string name)
			{
				lock (resolver)
				{
					// The name is ignored, so every setting reads as this id; Android returns the
					// named setting's value.
					var file = Path.Combine(Host.DataDir, AndroidId);
					if (!File.Exists(file))
					{
						File.WriteAllText(file, Guid.NewGuid().ToString("N").Substring(0, 16));
					}
					return File.ReadAllText(file);
				}
			}
		}
	}
}
