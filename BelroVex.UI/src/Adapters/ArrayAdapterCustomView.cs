using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;

namespace BelroVex.UI.Adapters
{
    /// <summary>
    /// ArrayAdapter whose rows are filled by a caller-supplied updater, reusing recycled row views.
    /// </summary>
    public class ArrayAdapterCustomView<T> : ArrayAdapter<T>
    {
        private Action<T, View> _updater;
        private int _resource;

        /// <summary>
        /// The list the adapter was made with; the base adapter keeps its own copy, which Add and
        /// Clear change, and rows are filled from that.
        /// </summary>
        private IList<T> _items;

        public ArrayAdapterCustomView(Context context, int resource, System.Collections.Generic.IList<T> items, Action<T, View> updater)
            : base (context, resource, 0, items)
        {
            _updater = updater;
            _resource = resource;
            _items = items;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        { 
            if (convertView == null)
            {
                convertView = Android.Views.LayoutInflater.From(this.Context).Inflate(_resource, parent, false);;
            }
            // Runs for new and recycled views alike, so the updater must reset every field it
            // sets.
            _updater(GetItem(position), convertView);
            return convertView;
        }
    }
}
