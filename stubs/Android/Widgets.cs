// Stand-in for the Android host (Xamarin.Android's Mono.Android): Android.Widget - the widgets and
// layouts the app's screens use, lists with their adapters, headers, footers and scrolling.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Java.Lang;

namespace Android.Widget
{
	/// <summary>
	/// Imitates Android.Widget without drawing: widgets keep only the state the app reads back, and
	/// a ListView builds a fixed screenful of rows from headers, adapter rows and footers whenever
	/// the host's layout pass finds it changed.
	/// </summary>
	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public FrameLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs) { }
	}

	/// <summary>
	/// Never scrolls in this stub; it only holds its child.
	/// </summary>
	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			public GravityFlags Gravity { get; set; }
		}
	}

	public class TextView : View
	{
		private string _text = "";
		private readonly Drawable _drawableRight;

		public TextView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var a = attrs as AttributeSet;
			if (a != null)
			{
				_text = Host.Text(a["text"]) ?? "";
				Hint = Host.Text(a["hint"]);
				if (a["drawableRight"] != null)
				{
					// Shown at its intrinsic size, here 48 pixels.
					_drawableRight = new Drawable();
					_drawableRight.SetBounds(0, 0, 48, 48);
				}
			}
		}

		public enum BufferType
		{
			Spannable = 1
		}

		/// <summary>Every change, also one made by the app, is told to the TextChanged listeners.</summary>
		public string Text
		{
			get { return _text; }
			set
			{
				_text = value ?? "";
				TextChanged?.Invoke(this, new TextChangedEventArgs(_text));
			}
		}

		public ICharSequence TextFormatted
		{
			set { Text = value == null ? null : value.ToString(); }
		}

		public string Hint { get; set; }

		public ICharSequence HintFormatted
		{
			set { Hint = value == null ? null : value.ToString(); }
		}

		public float TextSize { get; set; }
		public GravityFlags Gravity { get; set; }

		public event EventHandler<TextChangedEventArgs> TextChanged;

		public void SetText(ICharSequence text, BufferType type)
		{
			TextFormatted = text;
		}

		/// <summary>
		/// Typeface, colour and text appearance are ignored in this stub, unlike Android, which
		/// restyles the text.
		/// </summary>
		public void SetTypeface(Typeface tf, TypefaceStyle style) { }

		public void SetTextColor(Color color) { }

		public void SetTextAppearance(Context context, int resId) { }

		/// <summary>Left, top, right, bottom; only android:drawableRight is read from layouts.</summary>
		public Drawable[] GetCompoundDrawables()
		{
			return new[] { null, null, _drawableRight, null };
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var a = attrs as AttributeSet;
			Typeable = a == null || a["inputType"] != "none";
		}

		/// <summary>False for android:inputType="none": the keyboard does not open for it.</summary>
		internal bool Typeable { get; private set; }

		internal override bool FocusableByDefault { get { return true; } }
	}

	public class Button : TextView
	{
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class CheckBox : Button
	{
		public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public bool Checked { get; set; }

		public override bool PerformClick()
		{
			Checked = !Checked;
			return base.PerformClick();
		}
	}

	public class ImageView : View
	{
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public enum ScaleType
		{
			FitXy = 1
		}

		internal bool HasImage { get; private set; }

		public void SetImageBitmap(Bitmap bm)
		{
			HasImage = bm != null;
		}

		public void SetImageResource(int resId)
		{
			HasImage = resId != 0;
		}

		public void SetScaleType(ScaleType scaleType) { }
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ProgressBar : View
	{
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class NumberPicker : LinearLayout
	{
		private int _value;

		public NumberPicker(Context context) : base(context) { }

		public int MinValue { get; set; }
		public int MaxValue { get; set; }
		internal string[] DisplayedValues { get; private set; }

		public int Value
		{
			get { return _value; }
			set { _value = System.Math.Max(MinValue, System.Math.Min(MaxValue, value)); }
		}

		public void SetDisplayedValues(string[] displayedValues)
		{
			DisplayedValues = displayedValues;
		}
	}

	public abstract class BaseAdapter : Java.Lang.Object
	{
		internal event Action Changed;

		public abstract int Count { get; }

		public abstract View GetView(int position, View convertView, ViewGroup parent);

		public void NotifyDataSetChanged()
		{
			Changed?.Invoke();
		}
	}

	/// <summary>Holds its own copy of the items; each row shows item.ToString() in a TextView.</summary>
	public class ArrayAdapter<T> : BaseAdapter
	{
		private readonly List<T> _items;
		private readonly int _resource;
		private readonly int _textViewResourceId;

		public ArrayAdapter(Context context, int resource, IList<T> objects) : this(context, resource, 0, objects)
		{
		}

		public ArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> objects)
		{
			Context = context;
			_resource = resource;
			_textViewResourceId = textViewResourceId;
			_items = new List<T>(objects);
		}

		public Context Context { get; private set; }

		public override int Count { get { return _items.Count; } }

		public T GetItem(int position)
		{
			return _items[position];
		}

		public virtual void Add(T @object)
		{
			_items.Add(@object);
			NotifyDataSetChanged();
		}

		public virtual void Clear()
		{
			_items.Clear();
			NotifyDataSetChanged();
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = convertView ?? LayoutInflater.From(Context).Inflate(_resource, parent, false);
			var text = _textViewResourceId == 0 ? (TextView)view : view.FindViewById<TextView>(_textViewResourceId);
			text.Text = GetItem(position).ToString();
			return view;
		}
	}

	public class AdapterView : ViewGroup
	{
		public AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(int position)
			{
				Position = position;
			}

			public int Position { get; private set; }
		}

		public event EventHandler<ItemClickEventArgs> ItemClick;

		internal void OnItemClick(int position)
		{
			ItemClick?.Invoke(this, new ItemClickEventArgs(position));
		}
	}

	public class AbsListView : AdapterView
	{
		private EventHandler<ScrollEventArgs> _scroll;
		internal int FirstVisible;
		internal int TotalCount;

		public AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public class ScrollEventArgs : EventArgs
		{
			public ScrollEventArgs(int firstVisibleItem, int visibleItemCount, int totalItemCount)
			{
				FirstVisibleItem = firstVisibleItem;
				VisibleItemCount = visibleItemCount;
				TotalItemCount = totalItemCount;
			}

			public int FirstVisibleItem { get; private set; }
			public int VisibleItemCount { get; private set; }
			public int TotalItemCount { get; private set; }
		}

		/// <summary>The first handler sets the scroll listener, which is told the position at once, as Android does.</summary>
		public event EventHandler<ScrollEventArgs> Scroll
		{
			add
			{
				var first = _scroll == null;
				_scroll += value;
				if (first)
				{
					OnScroll();
				}
			}
			remove
			{
				_scroll -= value;
			}
		}

		internal void OnScroll()
		{
			_scroll?.Invoke(this, new ScrollEventArgs(FirstVisible, ChildCount, TotalCount));
		}
	}

	/// <summary>Shows a screenful of rows: its children are the rows shown, made by the adapter at each layout.</summary>
	public class ListView : AbsListView
	{
		/// <summary>
		/// Always ten rows are shown in this stub, whatever the list's height, unlike Android,
		/// which shows as many as fit.
		/// </summary>
		internal const int ScreenRows = 10;
		private readonly List<View> _headers = new List<View>();
		private readonly List<View> _footers = new List<View>();
		private BaseAdapter _adapter;
		private bool _dirty;

		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public BaseAdapter Adapter
		{
			get { return _adapter; }
			set
			{
				_adapter = value;
				// A null adapter throws here, whereas Android accepts null and empties the list.
				_adapter.Changed += MarkDirty;
				MarkDirty();
			}
		}

		private int RowCount
		{
			get { return _headers.Count + (_adapter == null ? 0 : _adapter.Count) + _footers.Count; }
		}

		/// <summary>The item count follows a change at once; the rows follow at the next layout.</summary>
		private void MarkDirty()
		{
			TotalCount = RowCount;
			_dirty = true;
		}

		public void AddHeaderView(View v)
		{
			_headers.Add(v);
			MarkDirty();
		}

		public void AddFooterView(View v)
		{
			_footers.Add(v);
			MarkDirty();
		}

		public bool RemoveFooterView(View v)
		{
			var removed = _footers.Remove(v);
			MarkDirty();
			return removed;
		}

		/// <summary>The row at a list position: headers, then the adapter's rows, then footers.</summary>
		internal View Row(int position)
		{
			var count = _adapter == null ? 0 : _adapter.Count;
			// Adapter rows get a null convertView every time in this stub; Android passes recycled
			// rows back for reuse.
			return position < _headers.Count ? _headers[position]
				: position < _headers.Count + count ? _adapter.GetView(position - _headers.Count, null, this)
				: _footers[position - _headers.Count - count];
		}

		internal void ScrollDown()
		{
			FirstVisible += ScreenRows;
			_dirty = true;
		}

		/// <summary>A row's own click listener takes the click; otherwise the list tells ItemClick.</summary>
		internal void ClickRow(int position)
		{
			var shown = position - FirstVisible;
			var row = shown >= 0 && shown < ChildCount ? GetChildAt(shown) : Row(position);
			if (row.HasClickListener)
			{
				row.PerformClick();
			}
			else
			{
				OnItemClick(position);
			}
		}

		internal override bool Layout()
		{
			if (!_dirty)
			{
				return false;
			}
			_dirty = false;
			FirstVisible = System.Math.Max(0, System.Math.Min(FirstVisible, TotalCount - ScreenRows));
			RemoveAllViews();
			for (var position = FirstVisible; position < System.Math.Min(TotalCount, FirstVisible + ScreenRows); position++)
			{
				var row = Row(position);
				if (row.ParentGroup != null)
				{
					row.ParentGroup.RemoveView(row);
				}
				AddView(row);
			}
			OnScroll();
			return true;
		}
	}
}
