using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using BelroVex.UI.Helpers.Extensions;
using BelroVex.UI.Inflations;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.BelroVex.Common.Enums;

namespace BelroVex.UI.Activities
{
    /// <summary>
    /// Shows the exchange chosen on ExchangeFragment (what leaves which account, what arrives in
    /// the other, at which rate) and carries it out; Ok tells the fragment to reset.
    /// </summary>
    [Activity(Theme = "@style/SherlockActionBarEmptyBg", Icon = "@drawable/smalllogo_noback",
        ScreenOrientation = ScreenOrientation.Portrait, Label = "@string/ConfirmExchangeTitle")]
    public class ConfirmExchangeActivity : ActivityWithBackButton
    {
        /// <summary>
        /// Set by ExchangeFragment before it starts this screen: the amount to give, the accounts
        /// (index 0 gives, index 1 receives) and the rate. Public and static, so logout clears it.
        /// </summary>
        public static Tuple<decimal, Account[], decimal> SavedData;

        private Tuple<decimal, Account[], decimal> _data;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.confirm_exchange);

            _data = SavedData;
            var amount = _data.Item1;
            var from = _data.Item2[0];
            var to = _data.Item2[1];
            var rate = _data.Item3;

            var inflater = LayoutInflater.From(this);
            FindViewById<ViewGroup>(Resource.Id.fromAccount).AddView(inflater.CreateAccountItemView(from));
            FindViewById<ViewGroup>(Resource.Id.toAccount).AddView(inflater.CreateAccountItemView(to));
            FindViewById<TextView>(Resource.Id.exchangeAmountText0).Text = Account.AmountToString(amount, from.AccountCurrency);
            FindViewById<TextView>(Resource.Id.exchangeAmountText1).Text = Account.AmountToString(amount * rate, to.AccountCurrency);
            FindViewById<TextView>(Resource.Id.equationText).Text =
                string.Format("1 {0} = {1} {2}", from.AccountCurrency.GetString(), rate, to.AccountCurrency.GetString());

            FindViewById<Button>(Resource.Id.proceedExchange).Click += ProcessExchange;
        }

        private void ProcessExchange(object sender, EventArgs e)
        {
            DialogManager.ShowIndeterminateProgress();
            ApiService.ProcessExchange(
                _data.Item2[0].AccountName,
                _data.Item2[1].AccountName,
                _data.Item1,
                _data.Item3,
                this.CheckResponseCurried<ApiResponse>(DialogManager, OnExchangeDone));
        }

        private void OnExchangeDone(ApiResponse response)
        {
            DialogManager.ShowNotificationModal(GetString(Resource.String.ExchangeSuccessful), null, () =>
            {
                SetResult(Result.Ok);
                Finish();
            });
        }
    }
}
