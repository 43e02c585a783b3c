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
		/// <summary>
		/// Draws nothing here, unlike Android's Canvas, which paints onto its bitmap.
		/// </summary>
		public void DrawRect(float left, float top, float right, float bottom, Paint paint) { }
		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
	}

	public sealed class Rect : Java.Lang.Object
	{
		internal int Left, Right;

		public int Width()
		{
			return Right - Left;
		}
	}

	public sealed class Bitmap : Java.Lang.Object
	{
		/// <summary>
		/// Does nothing in this stub, unlike Android, where Recycle frees the pixel memory and
		/// marks the bitmap recycled.
		/// </summary>
		public void Recycle()
		{
		}
	}

	/// <summary>PNG, JPEG and GIF data give a bitmap; anything else gives null, as an undecodable image does.</summary>
	public static class BitmapFactory
	{
		private static readonly byte[][] Signatures = { new byte[] { 0x89, 0x50, 0x4e, 0x47 }, new byte[] { 0xff, 0xd8, 0xff }, new byte[] { 0x47, 0x49, 0x46, 0x38 } };

		private static Bitmap Decode(byte[] data)
		{
			return Signatures.Any(s => data.Take(s.Length).SequenceEqual(s)) ? new Bitmap() : null;
		}

		public static Bitmap DecodeStream(Stream stream)
		{
			using (var memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return Decode(memory.ToArray());
			}
		}

		public static Bitmap DecodeResource(Resources res, int id)
		{
			return Decode(res.ReadDrawable(id));
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		public Rect Bounds { get; private set; } = new Rect();

		/// <summary>
		/// Only left and right are kept, so Bounds has no height, unlike Android, which keeps all
		/// four edges.
		/// </summary>
		public void SetBounds(int left, int top, int right, int bottom)
		{
			Bounds = new Rect { Left = left, Right = right };
		}

		public void Draw(Canvas canvas) { }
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

	public class SpannableString : Java.Lang.Object, ICharSequence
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
				throw new Java.Lang.Exception(string.Format("setSpan ({0} ... {1}) ends beyond length {2}", start, end, _text.Length));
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
		public static ICharSequence FromHtml(string source)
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
		/// <summary>
		/// The colour is dropped here, while Android's span keeps it.
		/// </summary>
		public ForegroundColorSpan(Android.Graphics.Color color)
		{
		}
	}
}
