// Stand-in for the Android host (Xamarin.Android's Mono.Android): the host's own state - the data
// folder, the app's package and resources (found through its ResourceDesigner attribute) and the
// main looper's queue.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace Android.Runtime
{
	internal static class Host
	{
		private static readonly object Lock = new object();
		private static Assembly _app;
		private static Dictionary<string, Dictionary<string, int>> _ids;
		private static Dictionary<int, string> _names;
		private static Dictionary<string, XElement> _values;
		private static string _valuesLanguage;
		private static XElement _manifest;

		/// <summary>BELROVEX_DATA, else a folder "data" beside the program.</summary>
		public static string DataDir
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("BELROVEX_DATA");
				dir = string.IsNullOrEmpty(dir) ? Path.Combine(AppContext.BaseDirectory, "data") : dir;
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// <summary>The assembly whose ResourceDesigner attribute says IsApplication.</summary>
		public static Assembly App
		{
			get
			{
				return _app ?? (_app = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a =>
					a.GetCustomAttributes<ResourceDesignerAttribute>().Any(r => r.IsApplication)));
			}
		}

		public static string AppDir
		{
			get { return App == null ? AppContext.BaseDirectory : Path.GetDirectoryName(App.Location); }
		}

		public static XElement Manifest
		{
			get
			{
				if (_manifest == null)
				{
					_manifest = XElement.Load(Path.Combine(AppDir, "Properties", "AndroidManifest.xml"));
				}
				return _manifest;
			}
		}

		public static string PackageName
		{
			get { return (string)Manifest.Attribute("package"); }
		}

		/// <summary>The file of a resource, e.g. ("layout", id of main) -> Resources/layout/main.xml, any case.</summary>
		public static string ResourceFile(string folder, int id)
		{
			var name = Name(id);
			var file = name == null ? null : Directory.GetFiles(Path.Combine(AppDir, "Resources", folder))
				.FirstOrDefault(f => string.Equals(Path.GetFileName(f).Split('.')[0], name, StringComparison.OrdinalIgnoreCase));
			if (file == null)
			{
				throw new Java.Lang.Exception(string.Format("{0} resource ID #0x{1:x}", folder, id));
			}
			return file;
		}

		#region Resource ids from the app's designer class
		private static void LoadIds()
		{
			if (_ids != null)
			{
				return;
			}
			lock (Lock)
			{
				var ids = new Dictionary<string, Dictionary<string, int>>();
				var names = new Dictionary<int, string>();
				var designer = App.GetCustomAttributes<ResourceDesignerAttribute>().First(r => r.IsApplication);
				foreach (var nested in App.GetType(designer.FullName).GetNestedTypes())
				{
					var kind = nested.Name.ToLowerInvariant();
					var map = ids[kind] = new Dictionary<string, int>();
					foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
					{
						var value = (int)field.GetValue(null);
						map[field.Name] = value;
						names[value] = field.Name;
					}
				}
				_names = names;
				_ids = ids;
			}
		}

		public static int Id(string kind, string name)
		{
			LoadIds();
			Dictionary<string, int> map;
			int id;
			return _ids.TryGetValue(kind, out map) && map.TryGetValue(name, out id) ? id : 0;
		}

		public static string Name(int id)
		{
			LoadIds();
			string name;
			return _names.TryGetValue(id, out name) ? name : null;
		}

		/// <summary>"@+id/x", "@id/x" -> the id; 0 when absent.</summary>
		public static int Ref(string value)
		{
			if (value == null || !value.StartsWith("@"))
			{
				return 0;
			}
			var parts = value.TrimStart('@', '+').Split('/');
			return parts.Length == 2 ? Id(parts[0], parts[1]) : 0;
		}
		#endregion

		#region Values (strings, colours, arrays) from Resources/values*/*.xml
		/// <summary>The value element of kind/name, from the folder of the current language first.</summary>
		public static XElement Value(string kind, string name)
		{
			var language = Android.Content.Res.Resources.Shared.Configuration.Locale.Language;
			lock (Lock)
			{
				if (_values == null || _valuesLanguage != language)
				{
					_valuesLanguage = language;
					_values = new Dictionary<string, XElement>();
					var folders = new[] { "values", "values-" + language }.Select(f => Path.Combine(AppDir, "Resources", f)).Where(Directory.Exists);
					foreach (var element in folders.SelectMany(f => Directory.GetFiles(f, "*.xml")).SelectMany(f => XElement.Load(f).Elements()))
					{
						_values[element.Name.LocalName + "/" + (string)element.Attribute("name")] = element;
					}
				}
				XElement value;
				return _values.TryGetValue(kind + "/" + name, out value) ? value : null;
			}
		}

		private static XElement Value(string kind, int id)
		{
			var name = Name(id);
			var element = name == null ? null : Value(kind, name);
			if (element == null)
			{
				throw new Java.Lang.Exception(string.Format("{0} resource ID #0x{1:x}", kind, id));
			}
			return element;
		}

		public static string String(int id)
		{
			return Unescape(Value("string", id).Value);
		}

		/// <summary>An attribute's text: "@string/x" is looked up, anything else is literal.</summary>
		public static string Text(string value)
		{
			if (value != null && value.StartsWith("@string/"))
			{
				var element = Value("string", value.Substring(8));
				return element == null ? value : Unescape(element.Value);
			}
			return value;
		}

		/// <summary>A colour resource, written #AARRGGBB.</summary>
		public static Android.Graphics.Color Color(int id)
		{
			return new Android.Graphics.Color((int)Convert.ToUInt32(Value("color", id).Value.Trim().TrimStart('#'), 16));
		}

		private static string Unescape(string text)
		{
			return text.Trim().Replace("\\n", "\n");
		}
		#endregion

		#region The main looper
		private class Message
		{
			public long Due;
			public object Owner;
			public Action Run;
		}

		private static readonly List<Message> Queue = new List<Message>();
		private static readonly Stopwatch Clock = Stopwatch.StartNew();
		private static int _mainThread = -1;

		public static long Now { get { return Clock.ElapsedMilliseconds; } }

		/// <summary>The first thread that pumps the looper is the main thread.</summary>
		public static bool OnMainThread
		{
			get { return _mainThread == -1 || _mainThread == Thread.CurrentThread.ManagedThreadId; }
		}

		public static System.Exception Crash { get; private set; }

		/// <summary>A new start of the app: no crash, nothing queued.</summary>
		public static void Restart()
		{
			Crash = null;
			lock (Queue)
			{
				Queue.Clear();
			}
		}

		public static void Post(Action run, long delayMillis = 0, object owner = null)
		{
			lock (Queue)
			{
				var message = new Message { Due = Now + Math.Max(0, delayMillis), Owner = owner, Run = run };
				// Kept in order of time, and posts for the same time in the order they came.
				var index = Queue.FindIndex(m => m.Due > message.Due);
				Queue.Insert(index < 0 ? Queue.Count : index, message);
			}
		}

		public static void RemoveCallbacks(object owner, Action run)
		{
			lock (Queue)
			{
				Queue.RemoveAll(m => m.Owner == owner && Equals(m.Run, run));
			}
		}

		/// <summary>Runs one message that is due; false when none is.</summary>
		public static bool RunOne()
		{
			_mainThread = Thread.CurrentThread.ManagedThreadId;
			Message message = null;
			lock (Queue)
			{
				if (Queue.Count > 0 && Queue[0].Due <= Now)
				{
					message = Queue[0];
					Queue.RemoveAt(0);
				}
			}
			if (message == null)
			{
				return false;
			}
			Guard(message.Run);
			return true;
		}

		/// <summary>Runs host work on the main thread; an exception the app does not handle kills the app.</summary>
		public static void Guard(Action run)
		{
			_mainThread = Thread.CurrentThread.ManagedThreadId;
			if (Crash != null)
			{
				return;
			}
			try
			{
				run();
			}
			catch (System.Exception e)
			{
				AndroidEnvironment.Raise(e);
				Crash = e;
			}
		}
		#endregion
	}
}
