/*
 * Adapter for tickets that keeps its own list next to the base adapter's storage. It reuses a
 * recycled row only when that row is a TextView and otherwise creates a new one. AddItem skips
 * tickets whose Id is already in the list, and Clear empties both stores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using BelroVex.UI.Inflations;
using Calvalin.BelroVex.Common.ApiDataModel.SupportApiData;
using Calvalin.BelroVex.Common.Enums;
using Object = Java.Lang.Object;

namespace BelroVex.UI
{
    public class TicketListAdapter : ArrayAdapter<Ticket>
    {
        private LayoutInflater _inflater;
        private IList<Ticket> _items;

        public TicketListAdapter(Context context, IList<Ticket> items) : base(context, 0, items)
        {
            _inflater = LayoutInflater.From(context);
            _items = items;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var ticket = GetItem(position);

            View view;
            if (convertView != null && convertView is TextView)
            {
                view = convertView;
            }
            else
            {
                view = _inflater.CreateTicketItemView(ticket);
            }
            // Filling runs for both new and reused rows, so a recycled row never keeps the
            // previous ticket's content.
            _inflater.FillTicketItemView(ticket, view);
            return view;
        } 

        public override void Clear()
        {
            base.Clear();
            // Both stores are emptied, so the Id check in AddItem starts from nothing.
            _items.Clear();
        }

        public void AddItem(Ticket ticket)
        {
            // A ticket is the same ticket by its Id, also when fetched again as a new object.
            if (!_items.Any(item => item.Id == ticket.Id))
            {
                // The ticket goes into both stores, keeping the duplicate check and the displayed
                // rows in step.
                _items.Add(ticket);
                base.Add(ticket);
            }
        }

        private enum ViewType
        {
            ClosedTicket = 0,
            OpenedTicket = 1
        }
    }
}
