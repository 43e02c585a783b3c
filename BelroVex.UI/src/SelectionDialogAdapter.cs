/*
 * Generic list adapter whose rows come from the caller: one function builds a row for an item,
 * another refills a recycled row, and a callback receives the clicked item. Items exposes the list
 * passed in.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace BelroVex.UI
{
    public class SelectionDialogAdapter<T> : ArrayAdapter<T>
    {
        private Context _context;
        private Func<T, View> _viewInflater;
        private Func<T, View, View> _viewRefiller;
        private Action<T> _clickCallback;
        public readonly IList<T> Items;

        public SelectionDialogAdapter(Context context, IList<T> items, Func<T, View> viewInflater, Func<T,View,View> viewRefiller, Action<T> clickCallback)
            : base(context, 0, items)
        {
            _context = context;
            _viewInflater = viewInflater;
            _viewRefiller = viewRefiller;
            _clickCallback = clickCallback;
            Items = items;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = GetItem(position);

            // This placeholder is always replaced by one of the two branches below.
            View v = new View(_context);
            if (convertView != null)
            {
                v = _viewRefiller(item, convertView);
            }
            else
            {
                v = _viewInflater(item);
            }
            // A new listener is attached on every call, so a recycled row reports its current item
            // rather than the one it showed before.
            v.SetOnClickListener(new Listeners.ViewOnClickListener(() => _clickCallback(item)));
            return v;
        }
    }
}
