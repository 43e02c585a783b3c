// Stand-in for the Android host (Xamarin.Android's support libraries): fragments and their
// manager, the ViewPager with its adapters and title strips, AppCompatActivity and its action bar.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V4.App
{
	public class Fragment : Java.Lang.Object
	{
		private int _state;
		private bool _created;
		internal ViewGroup Container;
		internal bool MenuVisible = true;

		public Android.Support.V7.App.AppCompatActivity Activity { get; internal set; }
		public Android.Views.View View { get; private set; }
		public bool HasOptionsMenu { get; set; }

		public Resources Resources
		{
			get
			{
				if (Activity == null)
				{
					throw new Java.Lang.Exception("Fragment " + this + " not attached to Activity");
				}
				return Activity.Resources;
			}
		}

		public virtual void OnCreate(Bundle savedInstanceState) { }
		public virtual Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) { return null; }
		public virtual void OnStart() { }
		public virtual void OnResume() { }
		public virtual void OnStop() { }
		public virtual void OnDestroyView() { }
		public virtual void OnActivityResult(int requestCode, int resultCode, Intent data) { }

		public virtual bool OnOptionsItemSelected(IMenuItem item)
		{
			return false;
		}

		public void StartActivityForResult(Intent intent, int requestCode)
		{
			ActivityStack.Start(intent, Activity, this, requestCode);
		}

		/// <summary>0 detached, 1 view made, 2 started, 3 resumed: steps up or down one state at a time.</summary>
		internal void MoveTo(int target)
		{
			while (_state < target)
			{
				switch (++_state)
				{
					case 1:
						if (!_created)
						{
							_created = true;
							OnCreate(null);
						}
						// savedInstanceState is always null here.
						View = OnCreateView(LayoutInflater.From(Activity), Container, null);
						if (View != null)
						{
							Container.AddView(View);
						}
						break;
					case 2:
						OnStart();
						break;
					case 3:
						OnResume();
						break;
				}
			}
			// Stepping down from resumed calls nothing, since this Fragment has no OnPause, while
			// Android calls onPause there. OnDestroy is never called, and OnCreate runs once per
			// fragment because _created stays set.
			while (_state > target)
			{
				switch (_state--)
				{
					case 2:
						OnStop();
						break;
					case 1:
						OnDestroyView();
						if (View != null)
						{
							Container.RemoveView(View);
						}
						View = null;
						break;
				}
			}
		}
	}

	public class FragmentManager : Java.Lang.Object
	{
		private readonly Android.Support.V7.App.AppCompatActivity _activity;
		internal readonly Dictionary<string, Fragment> Added = new Dictionary<string, Fragment>();
		internal readonly List<Fragment> Attached = new List<Fragment>();

		internal FragmentManager(Android.Support.V7.App.AppCompatActivity activity)
		{
			_activity = activity;
		}

		internal void Attach(Fragment fragment, ViewGroup container)
		{
			fragment.Activity = _activity;
			fragment.Container = container;
			Attached.Add(fragment);
			fragment.MoveTo(Math.Max(1, _activity.State));
		}

		internal void Detach(Fragment fragment)
		{
			Attached.Remove(fragment);
			fragment.MoveTo(0);
		}
	}

	/// <summary>Keeps each page's fragment in the manager: made once by GetItem, then detached and attached again.</summary>
	public abstract class FragmentPagerAdapter : Android.Support.V4.View.PagerAdapter
	{
		private readonly FragmentManager _fm;

		protected FragmentPagerAdapter(FragmentManager fm)
		{
			_fm = fm;
		}

		public abstract Fragment GetItem(int position);

		public override Java.Lang.Object InstantiateItem(Android.Views.View container, int position)
		{
			var tag = "android:switcher:" + container.Id + ":" + position;
			Fragment fragment;
			if (!_fm.Added.TryGetValue(tag, out fragment))
			{
				_fm.Added[tag] = fragment = GetItem(position);
			}
			fragment.MenuVisible = false;
			// Android queues the attach in a transaction committed in FinishUpdate; here the
			// fragment moves to the activity's state at once.
			_fm.Attach(fragment, (ViewGroup)container);
			return fragment;
		}

		public override void DestroyItem(Android.Views.View container, int position, Java.Lang.Object @object)
		{
			_fm.Detach((Fragment)@object);
		}

		internal override void SetPrimaryItem(Android.Views.View container, int position, Java.Lang.Object @object)
		{
			foreach (var fragment in _fm.Attached)
			{
				fragment.MenuVisible = fragment == @object;
			}
		}

		public override bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object)
		{
			return ((Fragment)@object).View == view;
		}
	}
}

namespace Android.Support.V4.View
{
	public abstract class PagerAdapter : Java.Lang.Object
	{
		public abstract int Count { get; }

		public abstract Java.Lang.Object InstantiateItem(Android.Views.View container, int position);
		public abstract void DestroyItem(Android.Views.View container, int position, Java.Lang.Object @object);

		public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);

		public virtual void StartUpdate(Android.Views.View container) { }
		public virtual void FinishUpdate(Android.Views.View container) { }
		internal virtual void SetPrimaryItem(Android.Views.View container, int position, Java.Lang.Object @object) { }

		public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position)
		{
			return null;
		}
	}

	/// <summary>Shows one page; keeps the pages beside it made, as the default off-screen limit of 1 does.</summary>
	public class ViewPager : ViewGroup
	{
		private PagerAdapter _adapter;
		private int _current;
		private bool _dirty;
		internal readonly SortedDictionary<int, Java.Lang.Object> Items = new SortedDictionary<int, Java.Lang.Object>();

		public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public class PageSelectedEventArgs : EventArgs
		{
			public PageSelectedEventArgs(int position)
			{
				Position = position;
			}

			public int Position { get; private set; }
		}

		public class PageScrolledEventArgs : EventArgs
		{
			public PageScrolledEventArgs(int position, float positionOffset)
			{
				Position = position;
				PositionOffset = positionOffset;
			}

			public int Position { get; private set; }
			public float PositionOffset { get; private set; }
		}

		public event EventHandler<PageSelectedEventArgs> PageSelected;
		public event EventHandler<PageScrolledEventArgs> PageScrolled;

		public PagerAdapter Adapter
		{
			get { return _adapter; }
			set
			{
				// Android's setAdapter destroys the old adapter's items and returns to page 0;
				// here Items and the current page carry over.
				_adapter = value;
				_dirty = true;
			}
		}

		public int CurrentItem { get { return _current; } }

		/// <summary>
		/// smoothScroll is ignored: PageScrolled fires once with offset 0 even for a smooth scroll,
		/// where Android reports intermediate offsets.
		/// </summary>
		public void SetCurrentItem(int item, bool smoothScroll)
		{
			if (_adapter == null || _adapter.Count == 0)
			{
				return;
			}
			item = Math.Max(0, Math.Min(item, _adapter.Count - 1));
			if (item == _current)
			{
				return;
			}
			_current = item;
			_dirty = true;
			PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
			PageScrolled?.Invoke(this, new PageScrolledEventArgs(item, 0));
		}

		/// <summary>The view of the page shown.</summary>
		internal Android.Views.View CurrentPage
		{
			get
			{
				Java.Lang.Object item;
				return _adapter != null && Items.TryGetValue(_current, out item)
					? Children.FirstOrDefault(c => !(c is PagerTitleStrip) && _adapter.IsViewFromObject(c, item))
					: null;
			}
		}

		internal override bool Layout()
		{
			if (!_dirty || _adapter == null)
			{
				return false;
			}
			_dirty = false;
			_adapter.StartUpdate(this);
			foreach (var item in Items.Where(i => Math.Abs(i.Key - _current) > 1).ToList())
			{
				Items.Remove(item.Key);
				_adapter.DestroyItem(this, item.Key, item.Value);
			}
			for (var position = Math.Max(0, _current - 1); position <= Math.Min(_adapter.Count - 1, _current + 1); position++)
			{
				if (!Items.ContainsKey(position))
				{
					Items[position] = _adapter.InstantiateItem(this, position);
				}
			}
			if (Items.ContainsKey(_current))
			{
				_adapter.SetPrimaryItem(this, _current, Items[_current]);
			}
			_adapter.FinishUpdate(this);
			return true;
		}
	}

	public class PagerTitleStrip : ViewGroup
	{
		public PagerTitleStrip(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}
	}

	public class PagerTabStrip : PagerTitleStrip
	{
		public PagerTabStrip(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public Android.Graphics.Color TabIndicatorColor { get; set; }
	}
}

namespace Android.Support.V7.App
{
	public class ActionBar : Java.Lang.Object
	{
		private readonly Android.App.Activity _activity;

		internal ActionBar(Android.App.Activity activity)
		{
			_activity = activity;
		}

		public string Title
		{
			// Sets the activity's Title; Android's action bar keeps its own title and leaves the
			// activity's as it was.
			set { _activity.Title = value; }
		}

		/// <summary>
		/// Empty here, as is SetDisplayHomeAsUpEnabled; Android hides the bar or shows the up
		/// arrow.
		/// </summary>
		public void Hide()
		{
		}

		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
		{
		}
	}

	public class AppCompatActivity : Android.App.Activity
	{
		private ActionBar _actionBar;
		private Android.Support.V4.App.FragmentManager _fragments;

		public Android.Support.V4.App.FragmentManager SupportFragmentManager
		{
			get { return _fragments ?? (_fragments = new Android.Support.V4.App.FragmentManager(this)); }
		}

		internal override void MoveFragments(int state)
		{
			foreach (var fragment in SupportFragmentManager.Attached.ToList())
			{
				fragment.MoveTo(state);
			}
		}

		/// <summary>The activity first, then the fragments that show their menu.</summary>
		internal override bool SelectMenuItem(IMenuItem item)
		{
			return base.SelectMenuItem(item)
				|| SupportFragmentManager.Attached.ToList().Any(f => f.HasOptionsMenu && f.MenuVisible && f.OnOptionsItemSelected(item));
		}

		public ActionBar SupportActionBar
		{
			get { return _actionBar ?? (_actionBar = new ActionBar(this)); }
		}

		public void SupportInvalidateOptionsMenu()
		{
			InvalidateOptionsMenu();
		}
	}
}
