/*
 * Title strip that draws a nine-patch frame across its middle, with a fixed margin on each side,
 * plus a red block marking the current page. The block moves with Position plus Offset. The caller
 * sets Position, Offset and ViewCount and triggers a redraw. ViewCount must be positive before the
 * first draw.
 */
using Android.Content;
using Android.Graphics;
using Android.Support.V4.View;
using Android.Util;
using Android.Widget;
using Android.Graphics.Drawables;

namespace BelroVex.UI.Layout
{
    public class CustomPagerTabStrip : PagerTitleStrip
    {
        private Paint _paintIndicator;
        private int _offsetLayout;

        private NinePatchDrawable _backgroundBitmap;

        public int Position { get; set; }
        public float Offset { get; set; }
        public int ViewCount { get; set; }

        public CustomPagerTabStrip(Context context) : this(context, null)
        {
        }

        public CustomPagerTabStrip(Context context, IAttributeSet atr) : base(context, atr)
        {
            _paintIndicator = new Paint();
            _paintIndicator.Color = Resources.GetColor(Resource.Color.redIndicator);
            _backgroundBitmap = (NinePatchDrawable)Resources.GetDrawable(Resource.Drawable.redIndicatorFrame);
            // Side margin as a fraction of screen width. On a 1080-pixel-wide screen this is 240
            // pixels.
            _offsetLayout = (int)(context.Resources.DisplayMetrics.WidthPixels * 0.22222222f);
        }

        protected override void OnDraw(Canvas canvas)
        {
            // Slot width per page. With Width 1080, margin 240 and ViewCount 3, this is (1080 -
            // 480) / 3 = 200.
            var width = (float)(Width - 2 * _offsetLayout) / ViewCount;
            _backgroundBitmap.SetBounds(_offsetLayout, 0, Width - _offsetLayout, Height);
            _backgroundBitmap.Draw(canvas);
            // With Position 1 and Offset 0.5, the block spans from 240 + 200 + 100 = 540 to 740.
            canvas.DrawRect(_offsetLayout + Position * width + Offset * width, 0, _offsetLayout + (Position + 1) * width + Offset * width, Height, _paintIndicator);
            canvas.DrawLine(_offsetLayout + Position * width + Offset * width, 0, _offsetLayout + (Position + 1) * width + Offset * width, Height, _paintIndicator);
        }
    }
}
