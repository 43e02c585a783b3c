/*
 * Shows a fixed array of prebuilt views as pager pages. Each view is added to the container when
 * the pager needs it and removed when it does not, but it stays in the array for reuse. The view
 * itself serves as the page key.
 */
using System;
using Android.Graphics;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace BelroVex.UI.Adapters
{
    public class PreviewPageAdapter : PagerAdapter
    {
        private View[] _pages;
        public PreviewPageAdapter(View[] content)
        {
            _pages = content;
        }
        public override Java.Lang.Object InstantiateItem(View collection, int position)
        {            
            var pageView = _pages[position];

            ((ViewGroup)collection).AddView(pageView, 0);

            // The view is returned as the key, so IsViewFromObject only has to compare for
            // equality.
            return pageView;
        }

        /// <summary>
        /// Only detaches the view from the container. The array still holds it, so a later
        /// InstantiateItem can add it back.
        /// </summary>
        public override void DestroyItem(View collection, int position, Java.Lang.Object view)
        {
            ((ViewGroup)collection).RemoveView((View)view);
        }

        public override int Count
        {
            get { return _pages.Length; }
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object obj)
        {
            return view.Equals(obj);
        }

        public override void FinishUpdate(View container) { }
        public override void StartUpdate(View container) { }
    }
}
