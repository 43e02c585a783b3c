// Stand-in for the Android host (Xamarin.Android's Mono.Android): the host shell, which plays the
// device's screen and user. It reads one command a line, runs the main looper until the app is
// quiet and prints what the screen shows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Net;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public static class HostShell
	{
		private const string Help = "commands (ID/N is the N-th child of ID): screen | type ID TEXT | click ID | touch ID | item LIST_ID N | scroll LIST_ID | menu ITEM_ID | page N | pick CONTAINER_ID N | back | up | net on|off | scan TEXT | wait MS | quit";

		/// <summary>What the camera sees: set by `scan TEXT`, read by the barcode scanner stand-in.</summary>
		public static string ScanText { get; set; }

		/// <summary>The app is quiet when nothing has run for this long and no progress indicator shows.</summary>
		private const int QuietMillis = 150;

		/// <summary>The longest a command waits for the app to become quiet.</summary>
		private const int MaxWaitMillis = 5000;

		private static bool Running
		{
			get { return Host.Crash == null && ActivityStack.Top != null; }
		}

		/// <summary>Starts the activity marked MainLauncher in the app's assembly, as tapping the app's icon does.</summary>
		public static void Launch(Assembly app)
		{
			var main = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
			Host.Restart();
			ActivityStack.Stack.Clear();
			Dialog.Showing.Clear();
			ActivityStack.Start(new Intent(Application.Context, main), null, null, -1);
			Settle(0);
		}

		/// <summary>Prints the screen, then runs commands until quit, end of input, or the app closes or dies.</summary>
		public static int Run(TextReader input, TextWriter output)
		{
			output.Write(Screen());
			string line;
			while (Running && (line = input.ReadLine()) != null && line.Trim() != "quit")
			{
				if (line.Trim().Length > 0)
				{
					output.Write(Execute(line));
				}
			}
			return Host.Crash == null ? 0 : 1;
		}

		/// <summary>Runs one command, waits until the app is quiet and returns the screen.</summary>
		public static string Execute(string command)
		{
			var words = command.Trim().Split(new[] { ' ' }, 2);
			var rest = words.Length > 1 ? words[1].Trim() : "";
			var args = rest.Split(new[] { ' ' }, 2);
			string answer = null;
			long wait;
			if (!Running)
			{
				return Screen();
			}
			Host.Guard(() => answer = Do(words[0], rest, args));
			Settle(words[0] == "wait" && long.TryParse(rest, out wait) ? wait : 0);
			return (answer == null ? "" : answer + "\n") + Screen();
		}

		private static string Do(string verb, string rest, string[] args)
		{
			var top = ActivityStack.Top;
			var dialog = Dialog.TopOf(top);
			int number;
			var hasNumber = int.TryParse(args.Length > 1 ? args[1] : rest, out number);
			if (dialog != null && (verb == "up" || verb == "menu" || verb == "page"))
			{
				return "a dialog is open";
			}
			switch (verb)
			{
				case "screen":
				case "wait":
					return null;
				case "back":
					if (dialog == null)
					{
						top.OnBackPressed();
					}
					else if (dialog.Cancelable)
					{
						dialog.Dismiss();
					}
					return null;
				case "up":
					top.SelectMenuItem(new MenuItem { ItemId = Android.Resource.Id.Home });
					return null;
				case "menu":
					var item = top.OptionsMenu == null ? null : top.OptionsMenu.Items.FirstOrDefault(i => i.ItemId == Host.Id("id", rest));
					if (item == null)
					{
						return "no menu item " + rest;
					}
					top.SelectMenuItem(item);
					return null;
				case "page":
					var pager = Shown(top.Window.Decor).OfType<ViewPager>().FirstOrDefault();
					if (pager == null || !hasNumber)
					{
						return "no pager or no page number";
					}
					pager.SetCurrentItem(number, true);
					return null;
				case "net":
					BroadcastReceiver.Send(new Intent(ConnectivityManager.ConnectivityAction).PutExtra(ConnectivityManager.ExtraNoConnectivity, rest == "off"));
					return null;
				case "scan":
					ScanText = rest.Length > 0 ? rest : null;
					return null;
			}
			var view = Find(args[0]);
			if (view == null)
			{
				return "no view " + args[0] + " on the screen";
			}
			if (!view.Enabled)
			{
				return args[0] + " is disabled";
			}
			var list = view as ListView;
			switch (verb)
			{
				case "type":
					var text = view as EditText;
					if (text == null || !text.Typeable)
					{
						return args[0] + " takes no typing";
					}
					view.RequestFocus();
					// A real keyboard adds characters at the cursor one keystroke at a time. Here
					// the field's whole text is replaced in a single assignment, and `type ID`
					// with no text empties it.
					text.Text = args.Length > 1 ? args[1] : "";
					return null;
				case "click":
					view.PerformClick();
					return null;
				case "touch":
					view.Tap();
					return null;
				case "item":
					if (list == null || !hasNumber || number < 0 || number >= list.TotalCount)
					{
						return "no such list or row";
					}
					list.ClickRow(number);
					return null;
				case "scroll":
					if (list == null)
					{
						return args[0] + " is not a list";
					}
					list.ScrollDown();
					return null;
				case "pick":
					var picker = view.Descendants().OfType<NumberPicker>().FirstOrDefault();
					if (picker == null || !hasNumber)
					{
						return "no number picker or no number";
					}
					picker.Value = number;
					return null;
			}
			return Help;
		}

		/// <summary>Runs the looper and lays out the screen until nothing has happened for a while.</summary>
		private static void Settle(long minMillis)
		{
			var start = Host.Now;
			var last = start;
			while (Host.Crash == null)
			{
				var worked = false;
				while (Host.RunOne())
				{
					worked = true;
				}
				Host.Guard(() => worked |= LayoutPass());
				var now = Host.Now;
				if (worked)
				{
					last = now;
				}
				// A real device has no such wait. Here a command returns only when one of two
				// things happens. Either the looper has been idle for QuietMillis past the
				// asked-for wait with no progress dialog or bar showing, or MaxWaitMillis beyond
				// that wait has passed. For example, `wait 1000` returns no sooner than 1000 ms
				// and no later than about 6000 ms. A timer that fires after the command returns
				// shows only on a later screen.
				if (now - start >= minMillis + MaxWaitMillis
					|| (now - start >= minMillis && now - last >= QuietMillis && !Busy()))
				{
					break;
				}
				Thread.Sleep(worked ? 0 : 5);
			}
		}

		private static bool Busy()
		{
			var top = ActivityStack.Top;
			return top != null && (Dialog.TopOf(top) is ProgressDialog || Windows(top).SelectMany(w => Shown(w.Decor)).OfType<ProgressBar>().Any());
		}

		/// <summary>Lays out the lists and pagers that changed, except those that are gone.</summary>
		private static bool LayoutPass()
		{
			var changed = false;
			var top = ActivityStack.Top;
			foreach (var window in top == null ? new Window[0] : Windows(top))
			{
				for (var round = 0; round < 10 && window.Decor.Descendants().Where(v => !Gone(v)).ToList().Aggregate(false, (any, v) => v.Layout() | any); round++)
				{
					changed = true;
				}
			}
			return changed;
		}

		private static bool Gone(View view)
		{
			return view != null && (view.Visibility == ViewStates.Gone || Gone(view.ParentGroup));
		}

		/// <summary>The activity's window, then its dialogs, the top one last.</summary>
		private static IEnumerable<Window> Windows(Activity activity)
		{
			lock (Dialog.Showing)
			{
				return new[] { activity.Window }.Concat(Dialog.Showing.Where(d => d.Context == activity).Select(d => d.Window)).ToList();
			}
		}

		/// <summary>The views a user sees: visible ones, and of a pager only its title strip and current page.</summary>
		private static IEnumerable<View> Shown(View view)
		{
			if (view.Visibility != ViewStates.Visible)
			{
				yield break;
			}
			yield return view;
			var pager = view as ViewPager;
			var group = view as ViewGroup;
			var children = pager != null ? pager.Children.Where(c => c is PagerTitleStrip || c == pager.CurrentPage)
				: group != null ? group.Children : Enumerable.Empty<View>();
			foreach (var shown in children.ToList().SelectMany(Shown))
			{
				yield return shown;
			}
		}

		/// <summary>
		/// A view on the screen by its id name, or ID/N for the N-th child of the view ID; while a
		/// dialog is open only its views can be reached.
		/// </summary>
		private static View Find(string name)
		{
			var parts = name.Split('/');
			int index;
			var id = Host.Id("id", parts[0]);
			var view = id == 0 ? null : Shown(Windows(ActivityStack.Top).Last().Decor).FirstOrDefault(v => v.Id == id);
			return parts.Length == 1 ? view
				: view is ViewGroup && int.TryParse(parts[1], out index) ? ((ViewGroup)view).GetChildAt(index)
				: null;
		}

		#region Printing the screen
		private static string Screen()
		{
			var output = new StringWriter();
			var top = ActivityStack.Top;
			if (Host.Crash != null)
			{
				output.WriteLine("crash: " + Host.Crash);
			}
			else if (top == null)
			{
				output.WriteLine("(no activity: the app has closed)");
			}
			else
			{
				output.WriteLine("== {0}: {1}", top.GetType().Name, top.Title);
				Print(output, top.Window.Decor, 1);
				var menu = top.OptionsMenu;
				if (menu != null && menu.Items.Count > 0)
				{
					output.WriteLine("menu: " + string.Join(" | ", menu.Items.Select(i => (Host.Name(i.ItemId) ?? i.ItemId.ToString()) + " " + Quote(i.Title))));
				}
				foreach (var dialog in Windows(top).Skip(1).Reverse().Take(1))
				{
					output.WriteLine("-- dialog");
					Print(output, dialog.Decor, 1);
				}
			}
			Drain(output, Toast.Shown, "toast: ");
			Drain(output, ActivityStack.OpenedUrls, "opened: ");
			return output.ToString();
		}

		private static void Drain(TextWriter output, List<string> lines, string prefix)
		{
			lock (lines)
			{
				foreach (var line in lines)
				{
					output.WriteLine(prefix + line);
				}
				lines.Clear();
			}
		}

		private static void Print(TextWriter output, View view, int depth)
		{
			var named = view.Id != 0 && Host.Name(view.Id) != null;
			if (view.Visibility != ViewStates.Visible)
			{
				if (named)
				{
					output.WriteLine("{0}{1} (hidden)", new string(' ', depth * 2), Describe(view));
				}
				return;
			}
			var text = view as TextView;
			var list = view as ListView;
			var pager = view as ViewPager;
			if (named || (text != null && text.Text.Length > 0) || view is NumberPicker)
			{
				output.WriteLine(new string(' ', depth * 2) + Describe(view));
				depth++;
			}
			if (list != null)
			{
				// A row is one line of its texts, followed by the named views in it that take clicks or text.
				for (var i = 0; i < list.ChildCount; i++)
				{
					var row = Shown(list.GetChildAt(i)).ToList();
					var texts = row.OfType<TextView>().Where(t => t.Text.Length > 0).Select(t => t.Text.Replace("\n", " "));
					output.WriteLine("{0}#{1} {2}", new string(' ', depth * 2), list.FirstVisible + i, string.Join(" | ", texts));
					foreach (var field in row.Where(v => v.Id != 0 && Host.Name(v.Id) != null && (v.HasClickListener || v is EditText)))
					{
						output.WriteLine("{0}  {1}", new string(' ', depth * 2), Describe(field));
					}
				}
			}
			else if (view is ViewGroup && !(view is NumberPicker))
			{
				foreach (var child in pager != null ? Shown(pager).Skip(1).Where(c => c.ParentGroup == pager) : ((ViewGroup)view).Children.ToList())
				{
					Print(output, child, depth);
				}
			}
		}

		private static string Describe(View view)
		{
			var parts = new List<string>();
			if (view.Id != 0 && Host.Name(view.Id) != null)
			{
				parts.Add(Host.Name(view.Id));
			}
			parts.Add(view.GetType().Name);
			var text = view as TextView;
			if (text != null)
			{
				parts.Add(Quote(text.Text));
				if (text.Text.Length == 0 && text.Hint != null)
				{
					parts.Add("hint " + Quote(text.Hint));
				}
				if (text.Gravity == GravityFlags.Right)
				{
					parts.Add("(right-aligned)");
				}
			}
			var check = view as CheckBox;
			if (check != null)
			{
				parts.Add(check.Checked ? "[x]" : "[ ]");
			}
			var picker = view as NumberPicker;
			if (picker != null)
			{
				parts.Add(picker.Value + (picker.DisplayedValues != null && picker.Value < picker.DisplayedValues.Length ? " " + Quote(picker.DisplayedValues[picker.Value]) : ""));
			}
			var image = view as ImageView;
			if (image != null && !image.HasImage)
			{
				parts.Add("(no image)");
			}
			var list = view as ListView;
			if (list != null)
			{
				parts.Add(string.Format("rows {0}-{1} of {2}", list.FirstVisible, list.FirstVisible + list.ChildCount - 1, list.TotalCount));
			}
			var pager = view as ViewPager;
			if (pager != null && pager.Adapter != null)
			{
				var titles = Enumerable.Range(0, pager.Adapter.Count).Select(i => pager.Adapter.GetPageTitleFormatted(i)).ToList();
				parts.Add(string.Format("page {0} of {1}", pager.CurrentItem, pager.Adapter.Count));
				if (titles.All(t => t != null))
				{
					parts.Add(string.Join(" | ", titles.Select((t, i) => i == pager.CurrentItem ? "[" + t + "]" : t.ToString())));
				}
			}
			if (!view.Enabled)
			{
				parts.Add("(disabled)");
			}
			return string.Join(" ", parts);
		}

		private static string Quote(string text)
		{
			return "\"" + (text ?? "").Replace("\n", "\\n") + "\"";
		}
		#endregion
	}
}
