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
					var path = Path.Combine(AppDir, "Properties", "AndroidManifest.xml");
					_manifest = File.Exists(path) ? XElement.Load(path) : new XElement("manifest");
				}
				return _manifest;
			}
		}

		public static string PackageName
		{
			get { return (string)Manifest.Attribute("package") ?? (Assembly.GetEntryAssembly() ?? typeof(Host).Assembly).GetName().Name; }
		}

		/// <summary>The file of a resource, e.g. ("layout", "main") -> Resources/layout/main.xml, any case.</summary>
		public static string ResourceFile(string folder, string name)
		{
			var root = Path.Combine(AppDir, "Resources");
			if (!Directory.Exists(root))
			{
				return null;
			}
			return Directory.GetDirectories(root)
				.Where(d => Path.GetFileName(d).Split('-')[0] == folder)
				.SelectMany(Directory.GetFiles)
				.FirstOrDefault(f => string.Equals(Path.GetFileName(f).Split('.')[0], name, StringComparison.OrdinalIgnoreCase));
		}

		public static XElement LoadXml(string folder, int id)
		{
			var name = Name(id);
			var file = name == null ? null : ResourceFile(folder, name);
			if (file == null)
			{
				throw new Android.Content.Res.Resources.NotFoundException(string.Format("Resource ID #0x{0:x} ({1})", id, folder));
			}
			return XElement.Load(file);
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
				var designer = App == null ? null : App.GetCustomAttributes<ResourceDesignerAttribute>().First(r => r.IsApplication);
				var type = designer == null ? null : App.GetType(designer.FullName);
				foreach (var nested in type == null ? new Type[0] : type.GetNestedTypes())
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
			return _ids.TryGetValue(kind, out map) && map.TryGetValue(name.Replace('.', '_'), out id) ? id : 0;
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
					var root = Path.Combine(AppDir, "Resources");
					var folders = Directory.Exists(root)
						? new[] { "values", "values-" + language }.Select(f => Path.Combine(root, f)).Where(Directory.Exists)
						: Enumerable.Empty<string>();
					foreach (var element in folders.SelectMany(f => Directory.GetFiles(f, "*.xml")).SelectMany(f => XElement.Load(f).Elements()))
					{
						_values[element.Name.LocalName + "/" + (string)element.Attribute("name")] = element;
					}
				}
				XElement value;
				return _values.TryGetValue(kind + "/" + name, out value) ? value : null;
			}
		}

		public static string String(int id)
		{
			var name = Name(id);
			var element = name == null ? null : Value("string", name);
			if (element == null)
			{
				throw new Android.Content.Res.Resources.NotFoundException(string.Format("String resource ID #0x{0:x}", id));
			}
			return Unescape(element.Value);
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

		public static Android.Graphics.Color Color(string value)
		{
			while (value != null && value.StartsWith("@color/"))
			{
				var element = Value("color", value.Substring(7));
				value = element == null ? null : element.Value.Trim();
			}
			if (value == null || !value.StartsWith("#"))
			{
				throw new Android.Content.Res.Resources.NotFoundException("Color " + value);
			}
			var hex = value.Substring(1);
			if (hex.Length <= 4)
			{
				hex = string.Concat(hex.Select(c => new string(c, 2)));
			}
			var argb = Convert.ToUInt32(hex, 16);
			return new Android.Graphics.Color((int)(hex.Length == 6 ? argb | 0xff000000 : argb));
		}

		private static string Unescape(string text)
		{
			text = text.Trim();
			if (text.Length > 1 && text.StartsWith("\"") && text.EndsWith("\""))
			{
				text = text.Substring(1, text.Length - 2);
			}
			return text.Replace("\\n", "\n").Replace("\\t", "\t").Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\@", "@").Replace("\\?", "?");
		}
		#endregion

		#region The main looper
		private class Message
		{
			public long Due;
			public object Owner;
			public Delegate Key;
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

		public static void Post(Action run, long delayMillis = 0, object owner = null, Delegate key = null)
		{
			lock (Queue)
			{
				var message = new Message { Due = Now + Math.Max(0, delayMillis), Owner = owner, Key = key ?? run, Run = run };
				// Kept in order of time, and posts for the same time in the order they came.
				var index = Queue.FindIndex(m => m.Due > message.Due);
				Queue.Insert(index < 0 ? Queue.Count : index, message);
			}
		}

		public static void RemoveCallbacks(object owner, Delegate key)
		{
			lock (Queue)
			{
				Queue.RemoveAll(m => m.Owner == owner && Equals(m.Key, key));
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
				if (!AndroidEnvironment.Raise(e))
				{
					Crash = e;
				}
			}
		}
		#endregion
	}
}
