/*
 * Builds one preview page view from a bitmap and styled text. The static CreateView does not keep
 * the content, so releasing the bitmap and text is left to the PreviewPageContent's owner.
 */
using System;
using Android.Views;
using BelroVex.UI.Structs;
using Android.Widget;
using Android.Content;
using Android.Util;

namespace BelroVex.UI.Layout
{
    public class PreviewPage : IDisposable
    {
        PreviewPageContent _content;
        public static View CreateView(Context context, PreviewPageContent content)
        {
            var layoutView = LayoutInflater.From(context).Inflate(Resource.Layout.previewPage, null);

            var viewImage = layoutView.FindViewById<ImageView>(Resource.Id.viewImage);
            var viewText = layoutView.FindViewById<TextView>(Resource.Id.viewText);
            viewImage.SetImageBitmap(content.Bitmap);
            // Spannable buffer so the spans in the content's text keep their styling.
            viewText.SetText(content.Text, TextView.BufferType.Spannable);

            return layoutView;
        }

        public void Dispose()
        {
            Log.Debug("Dispose  PreviewPage", "Dispose  PreviewPage");
            _content.Dispose();
        }
    }
}
