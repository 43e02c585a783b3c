/*
 * Shows Transaction items as history rows built by inflater extension helpers. A recycled row is
 * refilled in place; otherwise a new, non-clickable row is created.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using BelroVex.UI.Inflations;
using System.Collections.Generic;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;

namespace BelroVex.UI.Adapters
{
    public class TransactionAdapter : ArrayAdapter<Transaction>
    {
        private LayoutInflater _inflater;

        public TransactionAdapter(Context context, System.Collections.Generic.List<Transaction> items)
            : base (context, 0, items)
        {
            _inflater = LayoutInflater.From(context);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var historyItem = GetItem(position);

            if (convertView != null)
            {
                // A recycled row is refilled with this item's data instead of inflating a new one.
                return _inflater.FillHistoryItemView(historyItem, convertView);
            }

            return _inflater.CreateHistoryItemViewNonClickable(historyItem);
        }
    }
}
