/*
 * Pairs a preview bitmap with styled text and releases both on Dispose.
 */
using System;
using Android.Graphics;
using Android.Text;
using Calvalin.Logging;

namespace BelroVex.UI.Structs
{
    public struct PreviewPageContent : IDisposable
    {
        public readonly Bitmap Bitmap;
        public readonly SpannableString Text;

        public PreviewPageContent(Bitmap bitmap, SpannableString text)
        {
            Bitmap = bitmap;
            Text = text;
        }

        /// <summary>
        /// Struct copies hold the same bitmap and text, so disposing any copy recycles them for all
        /// copies. Each field is null-checked, so a default instance can be disposed.
        /// </summary>
        public void Dispose()
        {
            Log.Debug("Dispose  PreviewPageContent");
            if (Bitmap != null)
            {
                Bitmap.Recycle();
            }
            if (Text != null)
            {
                Text.Dispose();
            }
        }
    }
}
