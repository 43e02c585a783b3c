using System;
using System.Collections.Generic;
using Android.Views;
using BelroVex.UI.Listeners;

namespace BelroVex.UI.Helpers.Extensions
{
    public static class ViewExtensions
    {
        /// <summary>
        /// Replaces the group's children with one view per item; a click on a view reports its
        /// item and index.
        /// </summary>
        public static void SetViews<T>(this ViewGroup group, IList<T> items, Func<T, View> createView, Action<T, int> clickHandler)
        {
            group.RemoveAllViews();
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var index = i;
                var view = createView(item);
                view.Click += (sender, e) => clickHandler(item, index);
                group.AddView(view);
            }
        }

        /// <summary>
        /// As SetViews, for a pick of one item: each view can take focus, and taking focus picks
        /// its item, so the focused view shows the pick. From any item, focus moves down to the
        /// view nextFocusId names (the screen's confirm button).
        /// </summary>
        public static void SetViewsFocusable<T>(this ViewGroup group, IList<T> items, Func<T, ViewGroup, View> createView, Action<T, int> selectHandler, int nextFocusId)
        {
            var index = 0;
            group.SetViews(items, item =>
            {
                var view = createView(item, group);
                var itemIndex = index++;
                view.Focusable = true;
                view.FocusableInTouchMode = true;
                view.NextFocusDownId = nextFocusId;
                view.FocusChange += (sender, e) =>
                {
                    if (e.HasFocus)
                    {
                        selectHandler(item, itemIndex);
                    }
                };
                return view;
            }, selectHandler);
        }

        /// <summary>
        /// Sets the one click listener, dropping every handler added with Click +=; null leaves
        /// the view with none.
        /// </summary>
        public static void SetOnClickHandler(this View view, EventHandler handler)
        {
            view.SetOnClickListener(handler == null ? null : new ViewOnClickListener(() => handler(view, EventArgs.Empty)));
        }
    }
}
