/*
 * Feeds ticket messages to a list view. It builds a new row when no recycled view is offered and
 * otherwise refills the recycled one, using the inflater extensions. Every returned row gets a
 * click listener that passes that position's message to the callback given at construction.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using BelroVex.UI.Inflations;
using Calvalin.BelroVex.Common.ApiDataModel.SupportApiData;

namespace BelroVex.UI
{
    public class MessageListAdapter : ArrayAdapter<TicketMessage>
    {
        private LayoutInflater _inflater;
        private Action<TicketMessage> _onItemClick;

        public MessageListAdapter(Context context, IList<TicketMessage> items, Action<TicketMessage> onItemClick) : base(context, 0, items)
        {
            _inflater = LayoutInflater.From(context);
            _onItemClick = onItemClick;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var message = GetItem(position);

            View view;
            if (convertView == null)
            {
                view = _inflater.CreateMessageView(message);  
            }
            else
            {
                view = _inflater.FillMessageView(convertView, message);
            }
            // The listener is set on every call because a recycled row would otherwise keep the
            // closure for its previous message.
            view.SetOnClickListener(new Listeners.ViewOnClickListener(()=> _onItemClick(message)));
            return view;
        }
    }
}
