// Stand-in for the Android host (Xamarin.Android's Mono.Android): Android.App - the application,
// activities with their stack and lifecycle, dialogs, toasts and the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android
{
	/// <summary>The platform's own resource ids the project uses.</summary>
	public static class Resource
	{
		public static class Id
		{
			public const int Home = 16908332;
		}

		public static class Style
		{
			public const int ThemeTranslucentNoTitleBar = 16973840;
		}
	}
}

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool MainLauncher { get; set; }
		public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
		public Android.Content.PM.LaunchMode LaunchMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public bool Debuggable { get; set; }
	}

	public enum Result
	{
		Canceled = 0,
		Ok = -1
	}

	public class Application : ContextWrapper
	{
		private static Android.Content.Context _context;

		public Application()
		{
			_context = this;
		}

		public Application(IntPtr javaReference, JniHandleOwnership transfer) : this()
		{
		}

		/// <summary>The running application; a plain one when the host made none.</summary>
		public static Android.Content.Context Context
		{
			// Android's Application.Context is the running app's context; here, if none was made
			// yet, reading it makes a new Application, which then stays the stored context.
			get { return _context ?? new Application(); }
		}

		public virtual void OnCreate()
		{
		}
	}

	public class Activity : ContextWrapper
	{
		internal int State;
		internal bool Finishing;
		internal Activity Caller;
		internal Android.Support.V4.App.Fragment CallerFragment;
		internal int RequestCode = -1;
		internal Result ResultCode = Result.Canceled;
		internal Intent ResultData;
		private Menu _menu;
		private bool _menuValid;
		private Window _window;

		public Activity()
		{
			var attribute = GetType().GetCustomAttribute<ActivityAttribute>();
			Title = attribute == null ? null : Host.Text(attribute.Label);
		}

		public Intent Intent { get; set; }
		public string Title { get; set; }
		public Window Window { get { return _window ?? (_window = new Window(this)); } }
		public View CurrentFocus { get { return Window.Focus; } }
		public MenuInflater MenuInflater { get { return new MenuInflater(this); } }

		protected internal virtual void OnCreate(Bundle savedInstanceState) { }
		protected internal virtual void OnStart() { }
		protected internal virtual void OnResume() { }
		protected internal virtual void OnPause() { }
		protected internal virtual void OnStop() { }
		protected internal virtual void OnDestroy() { }
		protected internal virtual void OnSaveInstanceState(Bundle outState) { }
		protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

		public virtual void OnBackPressed()
		{
			Finish();
		}

		public virtual bool OnCreateOptionsMenu(IMenu menu)
		{
			return true;
		}

		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			return false;
		}

		/// <summary>
		/// Empty here; Android applies the theme to the activity.
		/// </summary>
		public void SetTheme(int resid)
		{
		}

		internal void InvalidateOptionsMenu()
		{
			_menuValid = false;
		}

		/// <summary>Built again after each invalidation; null when OnCreateOptionsMenu says there is none.</summary>
		internal Menu OptionsMenu
		{
			get
			{
				if (!_menuValid)
				{
					_menuValid = true;
					var menu = new Menu();
					_menu = OnCreateOptionsMenu(menu) ? menu : null;
				}
				return _menu;
			}
		}

		/// <summary>A chosen menu item goes to the activity; AppCompatActivity passes it on to its fragments.</summary>
		internal virtual bool SelectMenuItem(IMenuItem item)
		{
			return OnOptionsItemSelected(item);
		}

		public void SetContentView(int layoutResID)
		{
			SetContentView(LayoutInflater.From(this).Inflate(layoutResID, null));
		}

		public void SetContentView(View view)
		{
			Window.SetContentView(view);
		}

		public View FindViewById(int id)
		{
			return Window.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		public void RunOnUiThread(Action action)
		{
			if (Host.OnMainThread)
			{
				action();
			}
			else
			{
				Host.Post(action);
			}
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			ActivityStack.Start(intent, this, null, requestCode);
		}

		public void SetResult(Result resultCode)
		{
			SetResult(resultCode, null);
		}

		public void SetResult(Result resultCode, Intent data)
		{
			ResultCode = resultCode;
			ResultData = data;
		}

		public void Finish()
		{
			ActivityStack.Finish(this);
		}

		/// <summary>
		/// Finishes every activity in the stack, those above this one included; Android finishes
		/// this one and those below it that share its affinity.
		/// </summary>
		public void FinishAffinity()
		{
			foreach (var activity in ActivityStack.Stack.ToList())
			{
				activity.Finish();
			}
		}

		#region Lifecycle, as the host drives it
		internal virtual void MoveFragments(int state)
		{
		}

		internal void PerformCreate()
		{
			// savedInstanceState is always null: activities are never recreated from saved state
			// here.
			OnCreate(null);
			State = 1;
			MoveFragments(1);
		}

		internal void PerformStart()
		{
			OnStart();
			State = 2;
			MoveFragments(2);
		}

		internal void PerformResume()
		{
			OnResume();
			State = 3;
			MoveFragments(3);
		}

		internal void PerformPause()
		{
			MoveFragments(2);
			OnPause();
			State = 2;
		}

		internal void PerformStop()
		{
			MoveFragments(1);
			// The bundle is discarded; Android keeps it to recreate the activity.
			OnSaveInstanceState(new Bundle());
			OnStop();
			State = 1;
		}

		internal void PerformDestroy()
		{
			MoveFragments(0);
			OnDestroy();
			State = 0;
		}
		#endregion
	}

	public class ListActivity : Activity
	{
	}

	/// <summary>The task's activities, bottom first; every change runs later on the main looper, as on Android.</summary>
	internal static class ActivityStack
	{
		public static readonly List<Activity> Stack = new List<Activity>();
		public static readonly List<string> OpenedUrls = new List<string>();

		public static Activity Top { get { return Stack.LastOrDefault(); } }

		public static void Start(Intent intent, Activity caller, Android.Support.V4.App.Fragment fragment, int requestCode)
		{
			Host.Post(() =>
			{
				if (intent.Component == null)
				{
					// An ActionView intent: the browser opens its address.
					lock (OpenedUrls)
					{
						// Here the address is only recorded in OpenedUrls; nothing opens it.
						OpenedUrls.Add(intent.Data.ToString());
					}
					return;
				}
				var attribute = intent.Component.GetCustomAttribute<ActivityAttribute>();
				var existing = Stack.FirstOrDefault(a => a.GetType() == intent.Component && !a.Finishing);
				// Android also hands the new intent to the existing instance through OnNewIntent;
				// here that intent is dropped.
				if (existing != null && attribute != null && attribute.LaunchMode == Android.Content.PM.LaunchMode.SingleTask)
				{
					// The one instance comes to the front and those above it close.
					foreach (var above in Stack.Skip(Stack.IndexOf(existing) + 1).ToList())
					{
						above.Finishing = true;
						Remove(above);
					}
					return;
				}
				var previous = Top;
				if (previous != null && previous.State == 3)
				{
					previous.PerformPause();
				}
				var activity = (Activity)Activator.CreateInstance(intent.Component);
				activity.Intent = intent;
				activity.Caller = caller;
				activity.CallerFragment = fragment;
				activity.RequestCode = requestCode;
				Stack.Add(activity);
				activity.PerformCreate();
				if (activity.Finishing)
				{
					return;
				}
				activity.PerformStart();
				activity.PerformResume();
				if (previous != null && previous.State == 2)
				{
					previous.PerformStop();
				}
			});
		}

		public static void Finish(Activity activity)
		{
			if (activity.Finishing)
			{
				return;
			}
			activity.Finishing = true;
			Host.Post(() => Remove(activity));
		}

		/// <summary>The one below comes back (with the result it asked for) before the finished one stops.</summary>
		private static void Remove(Activity activity)
		{
			if (!Stack.Contains(activity))
			{
				return;
			}
			var wasTop = activity == Top;
			if (activity.State == 3)
			{
				activity.PerformPause();
			}
			Stack.Remove(activity);
			Dialog.CloseAll(activity);
			var top = Top;
			if (wasTop && top != null && top.State < 2)
			{
				top.PerformStart();
			}
			if (activity.RequestCode >= 0 && Stack.Contains(activity.Caller))
			{
				if (activity.CallerFragment != null)
				{
					activity.CallerFragment.OnActivityResult(activity.RequestCode, (int)activity.ResultCode, activity.ResultData);
				}
				else
				{
					activity.Caller.OnActivityResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
				}
			}
			if (wasTop && top != null && top.State < 3)
			{
				top.PerformResume();
			}
			if (activity.State == 2)
			{
				activity.PerformStop();
			}
			if (activity.State == 1)
			{
				activity.PerformDestroy();
			}
		}
	}

	public class Dialog : Java.Lang.Object
	{
		internal static readonly List<Dialog> Showing = new List<Dialog>();

		public Dialog(Android.Content.Context context) : this(context, 0)
		{
		}

		/// <summary>
		/// The theme is ignored here; Android styles the dialog's window with it.
		/// </summary>
		public Dialog(Android.Content.Context context, int themeResId)
		{
			Context = context;
			Window = new Window(context);
			Cancelable = true;
		}

		public Android.Content.Context Context { get; private set; }
		public Window Window { get; private set; }
		internal bool Cancelable { get; private set; }

		public event EventHandler DismissEvent;

		public void SetContentView(View view)
		{
			Window.SetContentView(view);
		}

		public void SetContentView(int layoutResID)
		{
			SetContentView(LayoutInflater.From(Context).Inflate(layoutResID, null));
		}

		public View FindViewById(int id)
		{
			return Window.FindViewById(id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		public void SetCancelable(bool flag)
		{
			Cancelable = flag;
		}

		public void Show()
		{
			lock (Showing)
			{
				Showing.Remove(this);
				Showing.Add(this);
			}
		}

		/// <summary>The dismiss listener is told later, on the main looper, as Android does.</summary>
		public virtual void Dismiss()
		{
			bool removed;
			lock (Showing)
			{
				removed = Showing.Remove(this);
			}
			if (removed)
			{
				Host.Post(() =>
				{
					var handler = DismissEvent;
					if (handler != null)
					{
						handler(this, EventArgs.Empty);
					}
				});
			}
		}

		internal static void CloseAll(Activity owner)
		{
			lock (Showing)
			{
				Showing.RemoveAll(d => d.Context == owner);
			}
		}

		/// <summary>The dialog on top of the activity's window, if any.</summary>
		internal static Dialog TopOf(Activity owner)
		{
			lock (Showing)
			{
				return Showing.LastOrDefault(d => d.Context == owner);
			}
		}
	}

	public class ProgressDialog : Dialog
	{
		public ProgressDialog(Android.Content.Context context, int theme) : base(context, theme)
		{
		}

		public bool Indeterminate { get; set; }
	}
}

namespace Android.Widget
{
	public enum ToastLength
	{
		/// <summary>
		/// Only Long is defined here; Android also has Short, with value 0.
		/// </summary>
		Long = 1
	}

	public class Toast : Java.Lang.Object
	{
		internal static readonly List<string> Shown = new List<string>();
		private string _text;

		public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration)
		{
			// Context and duration are ignored; only the text is kept.
			return new Toast { _text = text };
		}

		public void SetText(string s)
		{
			_text = s;
		}

		/// <summary>
		/// Records the text in Shown instead of putting it on screen as Android does.
		/// </summary>
		public void Show()
		{
			lock (Shown)
			{
				Shown.Add(_text);
			}
		}
	}
}
