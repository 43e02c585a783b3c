// Stand-in for the Android host (Xamarin.Android's Mono.Android): Android.Graphics and Android.Text
// as the project calls them. Bitmaps are decoded only far enough to tell an image from other bytes;
// nothing is drawn.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.Content.Res;
using Android.Runtime;
using Java.Lang;

namespace Android.Graphics
{
	public struct Color
	{
		private readonly int _argb;

		public Color(int argb)
		{
			_argb = argb;
		}

		public static Color Red { get { return new Color(unchecked((int)0xffff0000)); } }
		public static Color Blue { get { return new Color(unchecked((int)0xff0000ff)); } }

		public override string ToString()
		{
			return "#" + _argb.ToString("x8");
		}
	}

	public enum TypefaceStyle
	{
		Bold = 1
	}

	public class Typeface : Java.Lang.Object
	{
		public static readonly Typeface SansSerif = new Typeface();
	}

	public class Paint : Java.Lang.Object
	{
		public Color Color { get; set; }
	}

	public class Canvas : Java.Lang.Object
	{
		public void DrawRect(float left, float top, float right, float bottom, Paint paint) { }
		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
	}

	public sealed class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;

		public int Width()
		{
			return Right - Left;
		}
	}

	public sealed class Bitmap : Java.Lang.Object
	{
		internal Bitmap(string format)
		{
			Format = format;
		}

		internal string Format { get; private set; }

		public void Recycle()
		{
		}
	}

	/// <summary>PNG, JPEG and GIF data give a bitmap; anything else gives null, as an undecodable image does.</summary>
	public static class BitmapFactory
	{
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			var head = data.Skip(offset).Take(System.Math.Min(length, 4)).ToArray();
			return head.Take(4).SequenceEqual(new byte[] { 0x89, 0x50, 0x4e, 0x47 }) ? new Bitmap("png")
				: head.Take(3).SequenceEqual(new byte[] { 0xff, 0xd8, 0xff }) ? new Bitmap("jpeg")
				: head.Take(4).SequenceEqual(new byte[] { 0x47, 0x49, 0x46, 0x38 }) ? new Bitmap("gif")
				: null;
		}

		public static Bitmap DecodeStream(Stream stream)
		{
			using (var memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return DecodeByteArray(memory.ToArray(), 0, (int)memory.Length);
			}
		}

		public static Bitmap DecodeResource(Resources res, int id)
		{
			var data = res.ReadDrawable(id);
			return DecodeByteArray(data, 0, data.Length);
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		private Rect _bounds = new Rect();

		public Rect Bounds { get { return _bounds; } }

		public void SetBounds(int left, int top, int right, int bottom)
		{
			_bounds = new Rect { Left = left, Top = top, Right = right, Bottom = bottom };
		}

		public virtual void Draw(Canvas canvas) { }
	}

	public class NinePatchDrawable : Drawable
	{
	}
}

namespace Android.Text
{
	public enum SpanTypes
	{
		ExclusiveExclusive = 33
	}

	public interface ISpanned : ICharSequence
	{
	}

	public class SpannableString : Java.Lang.Object, ISpanned
	{
		private readonly string _text;

		public SpannableString(string source)
		{
			_text = source;
		}

		/// <summary>Only checks the range; the text shows no styling here.</summary>
		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
		{
			if (start < 0 || end > _text.Length || start > end)
			{
				throw new IndexOutOfBoundsException(string.Format("setSpan ({0} ... {1}) ends beyond length {2}", start, end, _text.Length));
			}
		}

		public override string ToString()
		{
			return _text;
		}
	}

	/// <summary>The text of the HTML: line breaks kept, other tags dropped, entities decoded.</summary>
	public static class Html
	{
		public static ISpanned FromHtml(string source)
		{
			var text = Regex.Replace(source, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase);
			return new SpannableString(WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")));
		}
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(System.Collections.Generic.IEnumerable<char> text)
		{
			Text = text;
		}

		public System.Collections.Generic.IEnumerable<char> Text { get; private set; }
	}
}

namespace Android.Text.Style
{
	public class ForegroundColorSpan : Java.Lang.Object
	{
		public ForegroundColorSpan(Android.Graphics.Color color)
		{
		}
	}
}
