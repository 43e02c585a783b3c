/*
 * Shows support tickets in a list that loads more as the user scrolls to its end, but only while
 * connected. The scroll handler is detached while a request is in flight. It is reattached after a
 * successful reply that says more tickets remain. A reload, from the menu or after a child
 * activity returns Ok, refetches from the first ticket as many tickets as are shown now.
 * Connection changes switch scroll paging on or off. A failed reply fills the list from the
 * service's cached tickets.
 */
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using BelroVex.UI.Activities;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.Logging;
using IMenuItem = Android.Views.IMenuItem;
using BelroVex.UI.Helpers.Extensions;
using BelroVex.UI.Fragments.Common;
using Calvalin.BelroVex.Common.ApiDataModel.SupportApiData;

namespace BelroVex.UI.Fragments
{
    public class SupportFragment : FragmentBase
    {
        /// <summary>
        /// Page size for scroll paging. It is also used as the reload size when the list is empty.
        /// </summary>
        private const int _ticketsPerPage = 10;

        /// <summary>
        /// Created in OnCreate, so it outlives view recreation. OnCreateView reattaches it with its
        /// existing rows.
        /// </summary>
        private TicketListAdapter _ticketListAdapter;
        /// <summary>
        /// Set only from a successful reply that has messages. While true, reaching the list end
        /// requests nothing.
        /// </summary>
        private bool _allTicketsLoaded;

        private TextView _placeHolder;
        private RelativeLayout _ticketListFull;

        public override void OnCreate(Bundle savedInstanceState)
        {
            Log.Trace();
            base.OnCreate(savedInstanceState);

            HasOptionsMenu = true;
            _ticketListAdapter = new TicketListAdapter(Activity, new List<Ticket>());
        }

        private void OnTicketListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            var ticket = _ticketListAdapter.GetItem(e.Position);

            // Serialized into the intent extra keyed by the content type's full name. Request code
            // 1 is also used for new tickets, so OnActivityResult treats both the same way.
            var content = new TicketMessagesContent()
            {
                TicketId = ticket.Id,
                Subject = ticket.Subject,
                TicketStatus = ticket.Status,
                TicketSender = ticket.Sender,
                Department = ticket.Department
            };

            var intent = new Intent(Activity, typeof(TicketMessagesActivity));
            var data = Serializer.SerializeObject(content);
            intent.PutExtra(content.GetType().ToString(), data);
            StartActivityForResult(intent, 1);
        }

        public override void OnResume()
        {
            base.OnResume();
        }
        
        private void SetUpdateOnScroll(bool update, View rootView = null)
        {
            // Falls back to the fragment's view. Returns quietly when there is no view, for
            // example when a delayed callback runs after OnDestroyView.
            rootView = rootView ?? View;

            if(rootView == null)
            {
                return;
            }

            var ticketList = rootView.FindViewById<ListView>(Resource.Id.listview);
            // Always detached first, so the handler is attached at most once however often this is
            // called.
            ticketList.Scroll -= OnScrollList;
            if (update)
            {
                ticketList.Scroll += OnScrollList;
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Log.Trace();
            
            var rootView = inflater.Inflate(Resource.Layout.supportScreen, null);
            var ticketList = rootView.FindViewById<ListView>(Resource.Id.listview);
            _ticketListFull = rootView.FindViewById<RelativeLayout>(Resource.Id.frame_layout);
            _placeHolder = rootView.FindViewById<TextView>(Resource.Id.placeHolder);
            ticketList.Adapter = _ticketListAdapter;

            // The empty-state placeholder is restored only after a full load; otherwise the
            // layout's default visibility stands.
            if (_allTicketsLoaded)
            {
                SetPlaceholderVisibility(_ticketListAdapter.Count == 0);
            }

            ticketList.ItemClick -= OnTicketListItemClick;
            ticketList.ItemClick += OnTicketListItemClick;

            // With an empty adapter, the first scroll event has 0 total, 0 first visible and 0
            // visible items. Since 0 == 0 + 0, that event requests the first page, but only if
            // connected here.
            SetUpdateOnScroll(PMApplication.Connected, rootView);

            // Event of the application class. It is removed in OnDestroyView so connection changes
            // stop reaching this fragment's old view.
            PMApplication.ConnectionChanged += HandleConnectionChanged;
            return rootView;
        }

        private void HandleConnectionChanged(bool connected)
        {
            SetUpdateOnScroll(connected);
        }

        public override void OnDestroyView()
        {
            // Unsubscribes before detaching scroll, so a connection change cannot reattach paging
            // to a view that is going away.
            PMApplication.ConnectionChanged -= HandleConnectionChanged;
            SetUpdateOnScroll(false);
            base.OnDestroyView();
        }

        private void GetTickets(bool reloaded = false)
        {
            // false shows the footer as a loading row. The reply callback hides it again.
            SetFooterVisibility(false);

            if (reloaded)
            {
                View.FindViewById<ListView>(Resource.Id.listview).Invalidate();
                // Reloads keep the current depth. With 25 rows shown this asks for tickets 1 to
                // 25; with an empty list, tickets 1 to 10.
                var lastPageSize = _ticketListAdapter.Count == 0 
                    ? _ticketsPerPage
                    : _ticketListAdapter.Count;

                ApiService.GetTickets(1, lastPageSize, reloaded, (ticketList, all) => OnLoadTicketsCallback(ticketList, all, true));
            }
            else
            {
                // Next page starts after the rows shown, 1-based. With 20 rows it asks for 10
                // tickets starting at 21. The callback clears and refills the adapter, so the list
                // shows exactly the latest reply's tickets.
                ApiService.GetTickets(_ticketListAdapter.Count + 1, _ticketsPerPage, reloaded, (ticketList, all) => OnLoadTicketsCallback(ticketList, all, false));
            }
        }

        private void OnScrollList(object sender, AbsListView.ScrollEventArgs e)
        {
            // Fires when the last item becomes visible; scroll paging is switched off before the
            // request so repeated scroll events do not start duplicate loads. The list is the
            // sender, as the first event comes during OnCreateView, before View is set.
            if(e.TotalItemCount == e.FirstVisibleItem + e.VisibleItemCount && !_allTicketsLoaded)
            {
                SetUpdateOnScroll(false, (View)sender);
                GetTickets(false);
            }
        }
        
        private void SetFooterVisibility(bool hidden)
        {
            Log.Debug($"==============================  FooterViewState ");

            // Posted to the main thread because API callbacks may arrive elsewhere. The view is
            // rechecked, since it may be gone by the time the post runs.
            PMApplication.Post(() =>
            {
                if (View != null)
                {
                    var footerView = View.FindViewById(Resource.Id.footer);
                    if (footerView != null)
                    {
                        Log.Debug("==============================  FooterViewState isHidden " + hidden);
                        footerView.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
                        Log.Debug("==============================  FooterViewState state " + footerView.Visibility);
                    }
                }
            });
        }

        private void SetPlaceholderVisibility(bool placeHolderVisible)
        {
            // Invisible rather than Gone, so the list and placeholder keep their layout space when
            // swapped.
            _ticketListFull.Visibility = placeHolderVisible ? ViewStates.Invisible : ViewStates.Visible;
            _placeHolder.Visibility = placeHolderVisible ? ViewStates.Visible : ViewStates.Invisible;
        }
        
        private void OnLoadTicketsCallback(TicketList ticketList, bool allLoaded, bool reloaded)
        {
            // A reply to a fragment that has left its activity meanwhile is dropped; the tickets
            // stay in the service's cache.
            if (Activity == null)
            {
                return;
            }

            Activity.RunOnUiThread(() =>
            {
                // The placeholder shows only when everything is loaded and the reply has no
                // messages. A partial empty page keeps the list visible.
                SetPlaceholderVisibility(allLoaded && (ticketList.Messages == null || ticketList.Messages.Count == 0));
            });
            // The loading footer is hidden whatever the outcome.
            SetFooterVisibility(true);

            Activity.CheckResponse(null, ticketList, 
                (ticketListSuccess) =>
                {
                    // A successful reply with null messages changes neither the rows nor
                    // _allTicketsLoaded, and leaves scroll paging off.
                    if (ticketList.Messages != null)
                    {
                        _ticketListAdapter.Clear();
                        foreach (var ticket in ticketList.Messages)
                        {
                            _ticketListAdapter.AddItem(ticket);
                        }

                        _allTicketsLoaded = allLoaded;

                        // Paging is re-armed only when more tickets remain and the device is
                        // connected. After the last page it stays off.
                        if (!allLoaded)
                        {
                            SetUpdateOnScroll(PMApplication.Connected);
                        }
                    }
                },
                (fail) =>
                {
                    // On failure the list shows the service's cached tickets in place of the
                    // current rows.
                    _ticketListAdapter.Clear();
                    foreach (var ticket in ApiService.GetCachedTickets())
                    {
                        _ticketListAdapter.Add(ticket);
                    }

                    // Paging is re-armed after a delay if still connected. _allTicketsLoaded is
                    // left as it was.
                    PMApplication.PostDelayed(() =>
                    {
                        SetUpdateOnScroll(PMApplication.Connected);
                    }, 1000);
                });
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // requestCode is not checked, so an Ok result from either child activity triggers a
            // full reload.
            if(resultCode == (int)Result.Ok)
            {
                GetTickets(true);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.actionReload:
                    // The flag is set on the service before the reload request is made.
                    ApiService.NeedUploadTickets = true;
                    GetTickets(true);
                    return true;
                case Resource.Id.actionNewTicket:
                    var intent = new Intent(Activity, typeof(NewTicketActivity));
                    StartActivityForResult(intent, 1);
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
