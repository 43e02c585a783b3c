/*
 * Two abstract activities share the two steps of a bank wire, for deposit and withdrawal alike.
 * BankWireForm collects the account, the amount and two countries, each picked from a server list
 * loaded once. Its subclass's Send builds the request through Fill, and the answer's fee and
 * exchangers go to ShowExchangers, which packs them with the account and amount into an Intent.
 * BankWireExchangers reads those extras back by the same keys, lets the user pick exchangers and
 * calls its own subclass's Send. The key constants tie the two classes together, so both sides
 * must change in step.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using BelroVex.Common.Resources;
using BelroVex.UI.Dialogs;
using BelroVex.UI.Helpers.Extensions;
using BelroVex.UI.Inflations;
using Calvalin.BelroVex.Common.ApiDataModel.CommonApiData;
using Calvalin.BelroVex.Common.ApiDataModel.TransferApiData;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.BelroVex.Common.Enums;
using Calvalin.BelroVex.ValueCheckers;

namespace BelroVex.UI.Activities
{
    /// <summary>
    /// First step of a bank wire, deposit or withdrawal: the account, the amount, the bank's and
    /// the user's countries, and what the subclass adds. The server's fee and exchangers go on to
    /// the next step.
    /// </summary>
    public abstract class BankWireForm : TransferForm
    {
        /// <summary>
        /// Null until the first PickCountry loads it; both country pickers then share the one list.
        /// </summary>
        private List<Country> _countries;
        /// <summary>
        /// Set only by a pick, so both countries stay null until the user chooses; the checkers
        /// read the fields' text, which the same pick fills.
        /// </summary>
        private Country _bankCountry;
        private Country _userCountry;

        /// <summary>
        /// Call after base.OnCreate. The layout must hold bank_country and user_country text views
        /// besides what SetUpAccountAndAmount uses. The submit action shows progress and then calls
        /// Send, so the subclass only has to make the request.
        /// </summary>
        protected void SetUpBankWireForm(int layout)
        {
            SetContentView(layout);
            SetUpAccountAndAmount(() =>
            {
                DialogManager.ShowIndeterminateProgress();
                Send();
            });
            SetUpCountryPicker(Resource.Id.bank_country, country => _bankCountry = country);
            SetUpCountryPicker(Resource.Id.user_country, country => _userCountry = country);
        }

        /// <summary>
        /// Sends the form (built with Fill) and hands the answer to ShowExchangers.
        /// </summary>
        protected abstract void Send();

        /// <summary>
        /// Copies the shared fields onto the subclass's request and returns the same object. A
        /// subclass can therefore set its own properties in an initializer and pass the object
        /// straight through, as the withdrawal step does.
        /// </summary>
        protected T Fill<T>(T data) where T : BankwireData
        {
            data.AccountName = AccountName;
            data.Amount = Amount;
            data.BankCountry = _bankCountry;
            data.UserCountry = _userCountry;
            return data;
        }

        /// <summary>
        /// The checker reads the field's text, not the stored Country, so the field stays empty and
        /// fails its check until a pick writes a name into it.
        /// </summary>
        private void SetUpCountryPicker(int id, Action<Country> picked)
        {
            var field = FindViewById<TextView>(id);
            field.Click += (sender, e) => PickCountry(field, picked);
            this.SetUpChecker(new EmptyStringChecker(GetString(Resource.String.add_country)), () => field.Text);
        }

        /// <summary>
        /// The countries are fetched at the first pick and kept for the other.
        /// </summary>
        private void PickCountry(TextView field, Action<Country> picked)
        {
            // On the first pick the list is fetched and stored, and then PickCountry calls itself
            // again; the second call finds the list and opens the dialog, so the tap that started
            // the fetch still leads to a choice.
            if (_countries == null)
            {
                DialogManager.ShowIndeterminateProgress(Strings.GettingCountries);
                ApiService.GetCountries(this.CheckResponseCurried<CountryList>(DialogManager, list =>
                {
                    _countries = list.CountriesList;
                    PickCountry(field, picked);
                }));
                return;
            }

            var inflater = LayoutInflater.From(this);
            // The dialog is captured by the item callback below, so it must exist before the
            // adapter is built; a choice closes it, shows the country's name in the field and
            // stores the country through picked.
            var dialog = new SelectionDialog<Country>(this);
            dialog.SetAdapter(new SelectionDialogAdapter<Country>(this, _countries, inflater.CreateCountryItemView,
                (country, view) => inflater.FillCountryItemView(country, view),
                country =>
                {
                    dialog.Dismiss();
                    field.Text = country.Name;
                    picked(country);
                })).Show();
        }

        /// <summary>
        /// nextStep is the subclass's step-two activity type. All extras go as strings: the amount
        /// as the field's raw text, the fee through ToString and the exchanger list serialized.
        /// BankWireExchangers reads them back by the matching keys.
        /// </summary>
        protected void ShowExchangers(Type nextStep, decimal fee, List<Exchanger> exchangers)
        {
            var intent = new Intent(this, nextStep);
            intent.PutExtra(BankWireExchangers.AccountId, AccountName);
            intent.PutExtra(BankWireExchangers.AmountId, Text(Resource.Id.transfer_amount));
            intent.PutExtra(BankWireExchangers.FeeId, fee.ToString());
            intent.PutExtra(BankWireExchangers.ExchangersId, Serializer.SerializeObject(exchangers));
            StartActivity(intent);
        }
    }

    /// <summary>
    /// Second step of a bank wire: the fee and the exchangers the server offered. A primary
    /// exchanger must be chosen, a secondary one may be; the subclass sends the choice.
    /// </summary>
    public abstract class BankWireExchangers : TransferForm
    {
        /// <summary>
        /// Extra keys written by BankWireForm.ShowExchangers and read in OnCreate; the writer and
        /// the reader must use the same constants.
        /// </summary>
        public const string AccountId = "Account";
        public const string AmountId = "Amount";
        public const string FeeId = "Fee";
        public const string ExchangersId = "Exchangers";

        /// <summary>
        /// _primary must be set before sending; _secondary may stay null and is passed on as it is.
        /// </summary>
        private Exchanger _primary;
        private Exchanger _secondary;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.deposit_bankwire_exchangers);

            // Every value comes from the extras by the keys above. The account string also picks
            // the currency for the fee text: the fee is read back as a decimal and formatted with
            // that account's currency.
            var account = Intent.GetSavedString(AccountId, bundle);
            FindViewById<TextView>(Resource.Id.transfer_account).Text = account;
            FindViewById<TextView>(Resource.Id.transfer_amount).Text = Intent.GetSavedString(AmountId, bundle);
            FindViewById<TextView>(Resource.Id.bankwire_fee).Text = string.Format(GetString(Resource.String.BankWireFee),
                Account.AmountToString(Intent.GetSavedDecimal(FeeId, bundle), AccountCurrencyHelper.GetByAccountString(account)));

            var exchangers = Intent.GetSavedString(ExchangersId, bundle).DeserializeObject<List<Exchanger>>();
            SetUpExchangerPicker(Resource.Id.primary_exchanger, exchangers, exchanger => _primary = exchanger);
            SetUpExchangerPicker(Resource.Id.secondary_exchanger, exchangers, exchanger => _secondary = exchanger);

            // Without a primary exchanger only a message is shown and nothing is sent; otherwise
            // progress is shown first, so the subclass's Send only makes the call.
            FindViewById(Resource.Id.transfer_submit).Click += (sender, e) =>
            {
                if (_primary == null)
                {
                    PMApplication.ShowMessage(Resource.String.SelectExchanger);
                    return;
                }
                DialogManager.ShowIndeterminateProgress();
                Send(_primary, _secondary);
            };
        }

        private void SetUpExchangerPicker(int id, List<Exchanger> exchangers, Action<Exchanger> picked)
        {
            var field = FindViewById<TextView>(id);
            // A pick writes the exchanger's name into the field and stores the exchanger through
            // picked; a later pick replaces it, and nothing here clears it.
            field.Click += (sender, e) => ListDialog.ShowGeneric(this, exchangers, exchanger =>
            {
                field.Text = exchanger.Name;
                picked(exchanger);
            });
        }

        protected abstract void Send(Exchanger primary, Exchanger secondary);

        /// <summary>
        /// The order is placed: after the notice both steps close.
        /// </summary>
        protected void Done()
        {
            DialogManager.ShowNotificationModal(GetString(Resource.String.BankWireOrderPlaced), null, FormActivity.ClearAll);
        }
    }
}
