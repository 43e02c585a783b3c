/*
 * Shows a list of countries, or any list, in a themed dialog and passes the tapped item to a
 * handler. Two static flags are shared by every call: _loading covers a pending country request
 * and _showing covers an open list. ShowCountries sets _loading, shows progress through the
 * DialogManager and requests countries. A successful response goes to ShowGeneric, which moves the
 * state from loading to showing. Tapping an item, or any close of the list, clears _showing.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using Java.Lang;
using BelroVex.Common;
using BelroVex.Common.Resources;
using Calvalin.Logging;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel.CommonApiData;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Object = Java.Lang.Object;
using BelroVex.UI.Helpers.Extensions;
using Android.Text;
using Calvalin.BelroVex.Common.Enums;
using Calvalin.BelroVex.Common.ApiDataModel.PaymentApiData;
using Calvalin.BelroVex.Common.ApiDataModel;
using Android.Support.V7.App;

namespace BelroVex.UI.Dialogs
{
    public class ListDialog
    {
        /// <summary>
        /// Guards only the check-and-set at the start of ShowCountries. The response callbacks run
        /// outside the lock.
        /// </summary>
        private static object _lock = new object();
        private static volatile bool _loading = false;
        private static volatile bool _showing = false;

        public static void ShowCountries(AppCompatActivity activity, DialogManager dialogManager, Action<Country> clickHandler)
        {
            lock (_lock)
            {
                // While a request is pending or a list is open, further calls do nothing.
                if (_loading || _showing) return;
                try
                {
                    _loading = true;
                    var apiService = Container.Resolve<ApiService>();

                    dialogManager.ShowIndeterminateProgress(BelroVex.Common.Resources.Strings.GettingCountries);
                    apiService.GetCountries(activity.CheckResponseCurried<CountryList>(dialogManager, response =>
                    {
                        ShowGeneric(activity, response.CountriesList, clickHandler);
                    },
                    fail =>
                    {
                        // A failed response clears _loading so a later call can retry.
                        _loading = false;
                    }));
                }
                catch (System.Exception ex)
                {
                    Log.Error(ex.ToString());
                    // Nothing is loading now, so a later tap may open the list.
                    _loading = false;
                }
            }
        }

        public static void ShowGeneric<T>(Activity activity, IList<T> items, Action<T> clickHandler)
        {
            // This check is not under the lock, and it is also reached directly by callers other
            // than ShowCountries.
            if (_showing) return;
            // The list is about to open, so the pending-request state ends here.
            _loading = false;
            _showing = true;
            var dialog = new Dialog(activity, Resource.Style.DialogTheme);
            var dialogView = (ViewGroup)LayoutInflater.From(activity).Inflate(Resource.Layout.each_list, null);
            var dialogListView = dialogView.FindViewById<ListView>(Resource.Id.listview);

            // Each row shows the item's text in the each_item layout. Positions match items one to
            // one because no header is added.
            dialogListView.Adapter = new ArrayAdapter<T>(activity, Resource.Layout.each_item, items);

            // A placeholder assignment, so the next lambda can refer to its own variable and
            // unsubscribe itself.
            EventHandler<AdapterView.ItemClickEventArgs> itemSelectedHandler = (sender, e) => {};

            itemSelectedHandler = (sender, e) =>
            {
                // Unsubscribing first means a second quick tap cannot call clickHandler again.
                dialogListView.ItemClick -= itemSelectedHandler;
                var item = items[e.Position];
                // The handler runs before the dialog closes.
                clickHandler(item);
                dialog.Dismiss();
                _showing = false;
            };
            dialogListView.ItemClick += itemSelectedHandler;

            // Covers Back or an outside touch, so _showing is cleared however the list closes.
            dialog.DismissEvent += (sender, e) => { _showing = false; };

            dialog.SetContentView(dialogView);
            dialog.Show();
        }
    }
}
