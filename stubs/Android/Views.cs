// Stand-in for the Android host (Xamarin.Android's Mono.Android): Android.Views - views and view
// groups with their events and listeners, windows with focus, options menus, touch events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
	/// <summary>
	/// Imitates Android.Views for a host that draws nothing: views sit in a tree of view groups
	/// under a window's decor frame, the window holds the focused view and raises FocusChange on
	/// each switch, and taps, clicks and options menus run through listeners.
	/// </summary>
	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	[Flags]
	public enum GravityFlags
	{
		Right = 5
	}

	public enum FocusSearchDirection
	{
		Down = 130
	}

	public enum DescendantFocusability
	{
		BlockDescendants = 393216
	}

	public enum WindowFeatures
	{
		NoTitle = 1
	}

	public enum SoftInput
	{
		StateAlwaysVisible = 5
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1
	}

	public sealed class MotionEvent : Java.Lang.Object
	{
		private readonly float _x;

		/// <summary>x is from the view's left edge.</summary>
		internal MotionEvent(MotionEventActions action, float x)
		{
			Action = action;
			_x = x;
		}

		public MotionEventActions Action { get; private set; }

		public float GetX()
		{
			return _x;
		}
	}

	public class ViewConfiguration : Java.Lang.Object
	{
		private static readonly ViewConfiguration Instance = new ViewConfiguration();

		public static ViewConfiguration Get(Context context)
		{
			return Instance;
		}
	}

	public class View : Java.Lang.Object
	{
		private IOnClickListener _onClick;
		private ClickHandlers _clickHandlers;
		private IOnTouchListener _onTouch;
		private TouchHandlers _touchHandlers;
		private bool _focusable;
		private bool _focusableInTouchMode;
		internal ViewGroup ParentGroup;
		internal Window OwnWindow;

		public View(Context context)
		{
			Context = context;
			Enabled = true;
			FocusableInTouchMode = FocusableByDefault;
		}

		/// <summary>Takes the standard attributes of the layout element it is inflated from.</summary>
		public View(Context context, IAttributeSet attrs) : this(context)
		{
			var a = attrs as AttributeSet;
			if (a != null)
			{
				Id = Host.Ref(a["id"]);
				Visibility = a["visibility"] == "gone" ? ViewStates.Gone : a["visibility"] == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
				Focusable = a["focusable"] == null ? Focusable : a["focusable"] == "true";
			}
		}

		internal virtual bool FocusableByDefault { get { return false; } }

		public interface IOnClickListener : IJavaObject
		{
			void OnClick(View v);
		}

		public interface IOnTouchListener : IJavaObject
		{
			bool OnTouch(View v, MotionEvent e);
		}

		public class TouchEventArgs : EventArgs
		{
			public TouchEventArgs(MotionEvent e)
			{
				Event = e;
			}

			public MotionEvent Event { get; private set; }
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus)
			{
				HasFocus = hasFocus;
			}

			public bool HasFocus { get; private set; }
		}

		/// <summary>The listener behind Click +=; a listener set later with SetOnClickListener replaces it.</summary>
		private sealed class ClickHandlers : Java.Lang.Object, IOnClickListener
		{
			public EventHandler Handler;

			public void OnClick(View v)
			{
				Handler?.Invoke(v, EventArgs.Empty);
			}
		}

		private sealed class TouchHandlers : Java.Lang.Object, IOnTouchListener
		{
			public EventHandler<TouchEventArgs> Handler;

			/// <summary>A Touch handler always takes the event.</summary>
			public bool OnTouch(View v, MotionEvent e)
			{
				Handler?.Invoke(v, new TouchEventArgs(e));
				return true;
			}
		}

		public Context Context { get; private set; }
		public int Id { get; set; }
		public ViewStates Visibility { get; set; }
		public bool Enabled { get; set; }
		public bool Clickable { get; set; }
		public int NextFocusDownId { get; set; }

		/// <summary>A view that cannot take focus cannot take it in touch mode either.</summary>
		public bool Focusable
		{
			get { return _focusable; }
			set
			{
				_focusable = value;
				_focusableInTouchMode &= value;
			}
		}

		/// <summary>Taps and RequestFocus give focus only to these: the host is always in touch mode.</summary>
		public bool FocusableInTouchMode
		{
			get { return _focusableInTouchMode; }
			set
			{
				_focusableInTouchMode = value;
				_focusable |= value;
			}
		}

		public ViewGroup.LayoutParams LayoutParameters { get; set; }
		public Resources Resources { get { return Context.Resources; } }
		/// <summary>
		/// Width is always the display's full width and Height always 0 in this stub, whereas
		/// Android gives the size measured at layout.
		/// </summary>
		public int Width { get { return Resources.DisplayMetrics.WidthPixels; } }
		public int Height { get { return 0; } }
		public bool IsFocused { get { return Window != null && Window.Focus == this; } }
		public IBinder WindowToken { get { return Window == null ? null : Window.Token; } }

		/// <summary>The window the view is shown in, null while it is not in one.</summary>
		internal Window Window
		{
			get
			{
				var view = this;
				while (view.ParentGroup != null)
				{
					view = view.ParentGroup;
				}
				return view.OwnWindow;
			}
		}

		internal bool HasClickListener { get { return _onClick != null; } }

		public event EventHandler Click
		{
			add
			{
				if (_clickHandlers == null || _onClick != _clickHandlers)
				{
					SetOnClickListener(_clickHandlers = new ClickHandlers());
				}
				_clickHandlers.Handler += value;
			}
			remove
			{
				if (_clickHandlers == null)
				{
					return;
				}
				_clickHandlers.Handler -= value;
				if (_clickHandlers.Handler == null && _onClick == _clickHandlers)
				{
					SetOnClickListener(null);
				}
			}
		}

		public event EventHandler<TouchEventArgs> Touch
		{
			add
			{
				if (_touchHandlers == null || _onTouch != _touchHandlers)
				{
					SetOnTouchListener(_touchHandlers = new TouchHandlers());
				}
				_touchHandlers.Handler += value;
			}
			remove
			{
				if (_touchHandlers != null)
				{
					_touchHandlers.Handler -= value;
				}
			}
		}

		public event EventHandler<FocusChangeEventArgs> FocusChange;

		public void SetOnClickListener(IOnClickListener l)
		{
			_onClick = l;
		}

		public void SetOnTouchListener(IOnTouchListener l)
		{
			_onTouch = l;
		}

		public virtual bool PerformClick()
		{
			if (_onClick == null)
			{
				return false;
			}
			_onClick.OnClick(this);
			return true;
		}

		/// <summary>A tap near the right edge: down and up go to the touch listener; an up it leaves takes focus, or clicks.</summary>
		internal void Tap()
		{
			foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
			{
				var e = new MotionEvent(action, Width - 1);
				if (_onTouch != null && _onTouch.OnTouch(this, e))
				{
					continue;
				}
				if (action == MotionEventActions.Up && !(!IsFocused && RequestFocus()))
				{
					PerformClick();
				}
			}
		}

		public bool Post(Action action)
		{
			Host.Post(action);
			return true;
		}

		/// <summary>
		/// Does nothing in this stub, unlike Android, which schedules a redraw.
		/// </summary>
		public void Invalidate()
		{
		}

		/// <summary>Nothing is drawn here, so the host never calls it.</summary>
		protected virtual void OnDraw(Android.Graphics.Canvas canvas)
		{
		}

		/// <summary>
		/// Padding is ignored in this stub, unlike Android, which applies it to the layout.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom)
		{
		}

		public bool RequestFocus()
		{
			var window = Window;
			if (window == null || !FocusableInTouchMode || !Enabled || Visibility != ViewStates.Visible)
			{
				return false;
			}
			window.SetFocus(this);
			return true;
		}

		public bool RequestFocus(FocusSearchDirection direction)
		{
			return RequestFocus();
		}

		internal void OnFocusChanged(bool hasFocus)
		{
			FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));
		}

		public View FindViewById(int id)
		{
			return Descendants().FirstOrDefault(v => v.Id == id);
		}

		public T FindViewById<T>(int id) where T : View
		{
			return (T)FindViewById(id);
		}

		/// <summary>This view and every view below it, in layout order.</summary>
		internal virtual IEnumerable<View> Descendants()
		{
			yield return this;
		}

		/// <summary>The host's layout pass: true when it changed something.</summary>
		internal virtual bool Layout()
		{
			return false;
		}
	}

	public class ViewGroup : View
	{
		internal readonly List<View> Children = new List<View>();

		public ViewGroup(Context context) : base(context)
		{
		}

		public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			/// <summary>
			/// Width and height are dropped in this stub, unlike Android, whose LayoutParams keep
			/// them in Width and Height.
			/// </summary>
			public LayoutParams(int width, int height)
			{
			}
		}

		public DescendantFocusability DescendantFocusability { get; set; }
		public int ChildCount { get { return Children.Count; } }

		public View GetChildAt(int index)
		{
			return index >= 0 && index < Children.Count ? Children[index] : null;
		}

		public void AddView(View child)
		{
			AddView(child, -1);
		}

		public void AddView(View child, int index)
		{
			if (child.ParentGroup != null)
			{
				throw new Java.Lang.Exception("The specified child already has a parent. You must call removeView() on the child's parent first.");
			}
			child.ParentGroup = this;
			Children.Insert(index < 0 ? Children.Count : index, child);
		}

		public void RemoveView(View view)
		{
			if (Children.Remove(view))
			{
				view.ParentGroup = null;
			}
		}

		public void RemoveAllViews()
		{
			foreach (var child in Children.ToList())
			{
				RemoveView(child);
			}
		}

		internal override IEnumerable<View> Descendants()
		{
			yield return this;
			foreach (var view in Children.ToList().SelectMany(c => c.Descendants()))
			{
				yield return view;
			}
		}
	}

	/// <summary>An activity's or a dialog's window: its content and the view that has the focus.</summary>
	public class Window : Java.Lang.Object
	{
		internal readonly FrameLayout Decor;
		internal readonly IBinder Token = new Binder();

		internal Window(Context context)
		{
			Decor = new FrameLayout(context) { OwnWindow = this };
		}

		internal View Focus { get; private set; }

		public void SetLayout(int width, int height)
		{
		}

		/// <summary>
		/// Always true here and never throws, unlike Android, which returns false for an
		/// unsupported feature and throws once content is set.
		/// </summary>
		public bool RequestFeature(WindowFeatures featureId)
		{
			return true;
		}

		public void SetSoftInputMode(SoftInput mode)
		{
		}

		internal void SetContentView(View view)
		{
			Decor.RemoveAllViews();
			Decor.AddView(view);
			Focus = null;
		}

		internal View FindViewById(int id)
		{
			return Decor.FindViewById(id);
		}

		internal void SetFocus(View view)
		{
			var old = Focus;
			if (old == view)
			{
				return;
			}
			Focus = view;
			if (old != null)
			{
				old.OnFocusChanged(false);
			}
			if (view != null)
			{
				view.OnFocusChanged(true);
			}
		}
	}

	public interface IMenu : IJavaObject
	{
	}

	public interface IMenuItem : IJavaObject
	{
		int ItemId { get; }
	}

	internal sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		public int ItemId { get; set; }
		public string Title { get; set; }
	}

	internal sealed class Menu : Java.Lang.Object, IMenu
	{
		public readonly List<MenuItem> Items = new List<MenuItem>();
	}

	/// <summary>Adds the items of Resources/menu/NAME.xml.</summary>
	public class MenuInflater : Java.Lang.Object
	{
		public MenuInflater(Context context)
		{
		}

		public void Inflate(int menuRes, IMenu menu)
		{
			foreach (var item in XElement.Load(Host.ResourceFile("menu", menuRes)).Elements("item"))
			{
				var attrs = new AttributeSet(item);
				((Menu)menu).Items.Add(new MenuItem { ItemId = Host.Ref(attrs["id"]), Title = Host.Text(attrs["title"]) });
			}
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum HideSoftInputFlags
	{
		None = 0
	}

	public class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
		{
			// True whenever a token is given in this stub, while Android gives true only if the
			// keyboard was showing and is now hidden.
			return windowToken != null;
		}
	}
}

namespace Android.OS
{
	public interface IBinder : IJavaObject
	{
	}

	public class Binder : Java.Lang.Object, IBinder
	{
	}
}
