/*
 * Drives a two-sided currency exchange screen where side 0 is the source currency and account and
 * side 1 the target. Rates come from ApiService at most once per five seconds and are stored by
 * exchange direction, while the chosen currencies and accounts live in two-element arrays indexed
 * by side. The typed amount is reparsed on every edit and shown converted at the current rate.
 * Next checks the amount and the source balance, then hands amount, accounts and rate to
 * ConfirmExchangeActivity through a static field. A successful confirmation resets the screen to
 * its defaults.
 */
using System;

using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Android.App;

using Calvalin.Logging;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel.ExchangeApiData;
using Calvalin.BelroVex.Common.Enums;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using BelroVex.Common.Resources;

using BelroVex.UI.Activities;
using BelroVex.UI.Common;
using BelroVex.UI.Fragments.Common;
using BelroVex.UI.Helpers.Extensions;

using Account = Calvalin.BelroVex.Common.ApiDataModel.UserApiData.Account;
using System.Linq;
using System.Collections.Generic;

namespace BelroVex.UI.Fragments
{
    public class ExchangeFragment : FragmentBase, IShowNotified
    {
        /// <summary>
        /// Each id array holds one view per side, index 0 for the source and 1 for the target,
        /// matching the indices of _currencies and _accounts.
        /// </summary>
        private static int[] _amountTextIds =
            {Resource.Id.exchangeAmountText0, Resource.Id.exchangeAmountText1};

        private static int[] _currencyTextIds =
            {Resource.Id.mainCurrencyText, Resource.Id.secondCurrencyText};

        private static int[] _currencyText2Ids =
            {Resource.Id.firstCurrencyText, Resource.Id.secondaryCurrencyText};

        private static int[] _accountTextIds =
            {Resource.Id.firstAccountText, Resource.Id.secondAccountText};

        private static int[] _accountsButtonsIds =
            {Resource.Id.firstAccountsButton, Resource.Id.secondAccountsButton};

        private static int[] _currencyButtonIds =
            {Resource.Id.firstCurrenciesButton, Resource.Id.secondCurrenciesButton};

        private const GravityFlags RightGravity = GravityFlags.Right;

        // Reload it once per 5 seconds if no other forcing conditions exist.
        private readonly TimeSpan _minRatesUpdateInterval = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Filled only by ReceiveRates and null until the first response; helpers treat null as no
        /// rates at all.
        /// </summary>
        private Dictionary<ExchangeDirection, decimal> _rates;
        private AccountCurrency[] _currencies;
        private Account[] _accounts;
        /// <summary>
        /// MinValue makes the first RequestExchangeRates call always reach the API.
        /// </summary>
        private DateTime _lastRatesUpdatedTime = DateTime.MinValue;
        /// <summary>
        /// Null when the field is empty or does not parse, which blanks both amount texts.
        /// </summary>
        private decimal? _inputAmount;

        /// <summary>
        /// A successful confirmation clears the input, resets to the default pair and redraws;
        /// clearing Text also raises TextChanged, which reparses the now empty field.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (resultCode == (int) Result.Ok && View != null)
            {
                View.FindViewById<EditText>(Resource.Id.exchangeAmount).Text = "";
                SetDefaultValues();
                RestoreViews(View);
            }
        }

        /// <summary>
        /// Reloads are throttled inside RequestExchangeRates, so showing the screen often does not
        /// flood the API.
        /// </summary>
        public void OnShow()
        {
            RequestExchangeRates();
        }

        private decimal GetRate()
        {
            return GetRate(_currencies);
        }

        /// <summary>
        /// Looks up the rate for the direction of the given pair and returns zero both when no
        /// rates have loaded and when the direction is missing; the currency dialog relies on that
        /// zero to reject a pair.
        /// </summary>
        private decimal GetRate(AccountCurrency[] currencies)
        {
            if (_rates == null)
            {
                return decimal.Zero;
            }

            var direction = ExchangeDirectionHelper.GetDirection(currencies);
            if (_rates.ContainsKey(direction))
            {
                return _rates[direction];
            }
            return decimal.Zero;
        }

        /// <summary>
        /// If Activity is still null here, RequestExchangeRates returns without stamping a time, so
        /// a later OnShow can still make the first load.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;

            SetDefaultValues();
            RequestExchangeRates();

            Log.Trace();
        }

        /// <summary>
        /// Resets only currencies and accounts; loaded rates and the request time are kept.
        /// </summary>
        private void SetDefaultValues()
        {
            // Side 0 defaults to Usd and side 1 to Eur; First throws if the user has no
            // account in either currency.
            _currencies = new[] {AccountCurrency.Usd, AccountCurrency.Eur};
            _accounts = _currencies.Select(x => ApiService.User.Accounts.First(a => a.AccountCurrency == x)).ToArray();
        }

        /// <summary>
        /// State lives in fields rather than views, so RestoreViews at the end lets a recreated
        /// view show the earlier choices.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Log.Trace();
            var root = inflater.Inflate(Resource.Layout.activity_exchange, null);

            root.FindViewById(Resource.Id.nextButton).Click += HandleNextClick;

            // GetAccountsClickHandler returns a new closure each call, so -= could not match it;
            // OnDestroyView clears those buttons with SetOnClickHandler(null) instead.
            for (var i = 0; i < 2; ++i)
            {
                root.FindViewById(_currencyButtonIds[i]).Click += CurrenciesClickHandler;
                root.FindViewById(_accountsButtonsIds[i]).Click += GetAccountsClickHandler(i);
            }
            root.FindViewById<EditText>(Resource.Id.exchangeAmount).TextChanged += HandleInputTextChanged;
            // For right-to-left languages the amount field, both result texts and both section
            // headers are right-aligned, with padding given in pixels.
            if (LanguageSelector.IsRtl())
            {
                root.FindViewById<EditText>(Resource.Id.exchangeAmount).Gravity = RightGravity;
                root.FindViewById<TextView>(Resource.Id.exchangeAmountText1).Gravity = RightGravity;
                root.FindViewById<TextView>(Resource.Id.exchangeAmountText0).Gravity = RightGravity;
                root.FindViewById<EditText>(Resource.Id.exchangeAmount).SetPadding(14, 11, 14, 0);
                root.FindViewById<TextView>(Resource.Id.exchangeAmountText1).SetPadding(14, 11, 14, 0);
                root.FindViewById<TextView>(Resource.Id.exchangeAmountText0).SetPadding(14, 11, 14, 0);
                root.FindViewById<TextView>(Resource.Id.sectionInTotal).LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) { Gravity = RightGravity };
                root.FindViewById<TextView>(Resource.Id.sectionInTotal).SetPadding(0, 15, 15, 0);
                root.FindViewById<TextView>(Resource.Id.sectionIn).LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent) { Gravity = RightGravity };
                root.FindViewById<TextView>(Resource.Id.sectionIn).SetPadding(0, 15, 15, 0);
            }

            RestoreViews(root);
            Log.Trace();
            return root;
        }

        private void CorruptSid(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Unhooks the handlers attached in OnCreateView while View is still available, before
        /// base.OnDestroyView.
        /// </summary>
        public override void OnDestroyView()
        {
            var root = View;
            root.FindViewById(Resource.Id.clearInput).Click -= CorruptSid;
            root.FindViewById(Resource.Id.nextButton).Click -= HandleNextClick;

            for (var i = 0; i < 2; ++i)
            {
                root.FindViewById(_currencyButtonIds[i]).Click -= CurrenciesClickHandler;
                root.FindViewById(_accountsButtonsIds[i]).SetOnClickHandler(null);
            }
            root.FindViewById<EditText>(Resource.Id.exchangeAmount).TextChanged -= HandleInputTextChanged;
            base.OnDestroyView();
        }

        /// <summary>
        /// Reads the whole field on each change rather than the edited part, so the stored amount
        /// always matches the visible text.
        /// </summary>
        private void HandleInputTextChanged(object sender, TextChangedEventArgs e)
        {
            var text = View.FindViewById<TextView>(Resource.Id.exchangeAmount).Text;
            _inputAmount = DecimalTools.Parse(text);

            UpdateAmountViews();
        }

        /// <summary>
        /// The root argument lets OnCreateView call this before the fragment's View is set. With
        /// input 100 and a rate of 0.9 the texts read 100 and 90; if rates are loaded but lack the
        /// pair's direction, GetRate gives zero and the target shows zero.
        /// </summary>
        private void UpdateAmountViews(View root = null)
        {
            root = root ?? View;
            var amountTexts = _amountTextIds.Select(root.FindViewById<TextView>).ToArray();

            if (_inputAmount != null && _currencies != null && _rates != null)
            {
                amountTexts[0].Text = Account.AmountToString(_inputAmount.Value, _currencies[0]);
                amountTexts[1].Text = Account.AmountToString(_inputAmount.Value * GetRate(), _currencies[1]);
            }
            else
            {
                amountTexts[0].Text = "";
                amountTexts[1].Text = "";
            }
        }

        /// <summary>
        /// Copies field state into a view tree, writing both currency labels of each side, the
        /// account names, the equation only when rates exist, and then the amount texts.
        /// </summary>
        private void RestoreViews(View root)
        {
            if (_currencies != null)
            {
                for (var i = 0; i < 2; ++i)
                {
                    foreach (var id in new[] { _currencyTextIds[i], _currencyText2Ids[i] })
                    {
                        root.FindViewById<TextView>(id).Text = _currencies[i].GetString();
                    }
                }
            }
            if (_accounts != null)
            {
                for (var i = 0; i < 2; ++i)
                {
                    root.FindViewById<TextView>(_accountTextIds[i]).Text = _accounts[i].AccountName;
                }
            }
            if (_rates != null)
            {
                UpdateEquation(root);
            }
            UpdateAmountViews(root);
        }

        /// <summary>
        /// Captures the side index so each accounts button opens the dialog for its own side.
        /// </summary>
        private EventHandler GetAccountsClickHandler(int index)
        {
            return (sender, e) => ShowAccountsDialog(index);
        }

        /// <summary>
        /// Lists only accounts in the side's currency; exactly one account gives a notice instead,
        /// as there is nothing to switch to, while zero accounts still opens the dialog with an
        /// empty list.
        /// </summary>
        private void ShowAccountsDialog(int index)
        {
            if (_currencies == null)
            {
                DialogManager.ShowNotificationModal(Strings.PleaseSelectCurrenciesFirst);
                return;
            }
            List<Account> availableAccounts = ApiService.User.Accounts.Where(x => x.AccountCurrency == _currencies[index]).ToList();
            if (availableAccounts.Count == 1)
            {
                DialogManager.ShowNotificationModal(String.Format(PMApplication.GetString(Resource.String.noOtherWalletsForSelectedCurrency),
                    _currencies[index].GetString()));
                return;
            }
            var dialog = new Dialogs.SelectAccountDialog(Activity, account => SelectAccount(index, account), availableAccounts);
            dialog.Show();
        }

        /// <summary>
        /// The time is stamped before the call, so requests are spaced by send time and one that
        /// yields no rates still blocks the next for five seconds; calls at 0 s and 3 s send once,
        /// and a call at 6 s sends again.
        /// </summary>
        private void RequestExchangeRates()
        {
            if (Activity == null)
            {
                return;
            }

            DateTime now = DateTime.Now;
            if (now - _lastRatesUpdatedTime > _minRatesUpdateInterval)
            {
                _lastRatesUpdatedTime = now;
                ApiService.GetRates(Activity.CheckResponseCurried<
                    ExchangeRatesData>(null, ReceiveRates));
            }
        }

        /// <summary>
        /// The table is rebuilt from response.Rates with each value cast to decimal; ToDictionary
        /// throws on a repeated key.
        /// </summary>
        private void ReceiveRates(ExchangeRatesData response)
        {
            if (_rates != null)
            {
                _rates.Clear();
            }
            else
            {
                _rates = new Dictionary<ExchangeDirection, decimal>();
            }

            _rates = response.Rates.ToDictionary(x => x.Key, x => (decimal)x.Value);

            // A response arriving after the view is gone only updates the fields, and RestoreViews
            // shows them when a view is made again.
            if (View == null)
            {
                return;
            }
            if (_currencies != null)
            {
                UpdateEquation();
                UpdateAmountViews();
            }
        }

        /// <summary>
        /// Needs _currencies set; with a rate of 0.9 the text reads 1, the side 0 currency, = 0.9
        /// and the side 1 currency.
        /// </summary>
        private void UpdateEquation(View rootView = null)
        {
            rootView = rootView ?? View;

            rootView.FindViewById<TextView>(Resource.Id.equationText).Text = string.Format("1 {0} = {1} {2}", _currencies[0].GetString(), GetRate(), _currencies[1].GetString());
        }

        /// <summary>
        /// Writes the choice into the side's slot and refreshes only that side's label, so both
        /// _accounts and View must exist.
        /// </summary>
        private void SelectAccount(int index, Account account)
        {
            _accounts[index] = account;
            UpdateAccountView(index);
        }

        private void UpdateAccountView(int index)
        {
            View.FindViewById<TextView>(_accountTextIds[index]).Text = _accounts[index].AccountName;
        }

        /// <summary>
        /// Checks run in order, each showing its own message and stopping: non-blank text, a parsed
        /// amount above zero, chosen accounts, then the source balance.
        /// </summary>
        private void HandleNextClick(object sender, EventArgs e)
        {
            var rawAmount = View.FindViewById<TextView>(Resource.Id.exchangeAmount).Text;

            if (string.IsNullOrWhiteSpace(rawAmount))
            {
                PMApplication.ShowMessage(Resource.String.invalidAmount);
                return;
            }
            decimal? amount = DecimalTools.Parse(rawAmount);
            if (amount == null || amount <= decimal.Zero)
            {
                PMApplication.ShowMessage(Resource.String.exchangeMinimum);
                return;
            }
            var convertibleAmount = amount.Value;

            if (_accounts == null)
            {
                PMApplication.ShowMessage(Resource.String.invalidAccounts);
                return;
            }
            // UpdateAccounts replaces User.Accounts, so the chosen wallets are read from it afresh.
            _accounts = _accounts.Select(a => ApiService.User.Accounts.First(x => x.AccountName == a.AccountName)).ToArray();
            // The lookup above throws if a chosen account's name is no longer in User.Accounts.
            // Only the source account's balance is compared, so a balance of 50 with an amount of
            // 60 stops here.
            if (_accounts[0].Amount < convertibleAmount)
            {
                PMApplication.ShowMessage(Resource.String.notEnoughMoneyForExchange);
                return;
            }

            ProceedWithExchange(convertibleAmount);
        }

        /// <summary>
        /// SavedData must be set before the activity starts, since the data travels through that
        /// static field and not the intent. The rate is read at this moment, so it is zero when
        /// rates lack the pair's direction; OnActivityResult looks only at the result code, not at
        /// request code 0.
        /// </summary>
        private void ProceedWithExchange(decimal amountToConvert)
        {
            if (_rates != null)
            {
                ConfirmExchangeActivity.SavedData = Tuple.Create(amountToConvert, _accounts, GetRate());
                var confirmIntent = new Intent(Activity, typeof(ConfirmExchangeActivity));
                StartActivityForResult(confirmIntent, 0);
            }
            else
            {
                PMApplication.ShowMessage(Resource.String.transactionImpossible);
            }
        }

        /// <summary>
        /// Each picker lists the DisplayNames values and its index is cast straight to
        /// AccountCurrency both ways, so the display order must match the enum's numeric values.
        /// </summary>
        private void CurrenciesClickHandler(object sender = null, EventArgs e = null)
        {
            var dialog = new Dialog(Activity, Android.Resource.Style.ThemeTranslucentNoTitleBar);
            dialog.SetContentView(Resource.Layout.fragment_exchange_dialog);
            var dialogPickerIds = new[] { Resource.Id.firstPickerContainer, Resource.Id.secondPickerContainer };
            var pickerContainers = dialogPickerIds.Select(dialog.FindViewById<ViewGroup>).ToArray();
            var pickers = pickerContainers.Select(x => new NumberPicker(Activity)).ToArray();
            for (int i = 0; i < pickers.Length; i++)
            {
                pickers[i].LayoutParameters = new ViewGroup.LayoutParams(
                    ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
                pickers[i].DescendantFocusability = DescendantFocusability.BlockDescendants;
                pickerContainers[i].AddView(pickers[i]);
                pickers[i].MinValue = 0;
                pickers[i].MaxValue = AccountCurrencyHelper.DisplayNames.Values.Count() - 1;
                pickers[i].SetDisplayedValues(AccountCurrencyHelper.DisplayNames.Values.ToArray());
                // Starts each picker on that side's current account currency, or index 0 when no
                // account is chosen.
                if (_accounts != null && _accounts[i] != null)
                {
                    pickers[i].Value = (int)_accounts[i].AccountCurrency;
                }
            }
            var cancelButton = dialog.FindViewById(Resource.Id.transactionExecuteNo);
            var okButton = dialog.FindViewById(Resource.Id.cancelExchangeButton);
            cancelButton.Click += (sender2, e2) => dialog.Dismiss();
            // Checks run as same currency, then no rate, then a wallet for each side, and the
            // dialog stays open on any failure; since GetRate returns zero before rates load,
            // every pair is rejected until the first response arrives.
            okButton.Click += (sender2, e2) =>
            {
                var selectedCurrencies = pickers.Select(x => (AccountCurrency)x.Value).ToArray();
                Log.Debug("{0} {1}", selectedCurrencies[0], selectedCurrencies[1]);

                if (selectedCurrencies.SameElements())
                {
                    PMApplication.ShowMessage(Resource.String.sameCurrenciesError);
                    return;
                }
                if (selectedCurrencies.Length == 2 && GetRate(selectedCurrencies) == decimal.Zero)
                {
                    PMApplication.ShowMessage(Resource.String.noExchangeRateForWallets);
                    return;
                }
                if (!IsCurrencyHasAccount(selectedCurrencies[0]))
                {
                    PMApplication.ShowMessage(Resource.String.noWalletForSelectedCurrency);
                    return;
                }
                if (!IsCurrencyHasAccount(selectedCurrencies[1]))
                {
                    PMApplication.ShowMessage(Resource.String.noWalletForSelectedCurrency);
                    return;
                }
                dialog.Dismiss();
                SelectCurrencies(selectedCurrencies);
            };
            dialog.Show();
        }

        /// <summary>
        /// Accounts are realigned before the labels are written, and rate-based texts are updated
        /// only once rates exist.
        /// </summary>
        private void SelectCurrencies(AccountCurrency[] selectedCurrencies)
        {
            _currencies = selectedCurrencies;
            SelectAccountsByCurrencies();
            for (int i = 0; i < 2; ++i)
            {
                foreach (var id in new[] { _currencyTextIds[i], _currencyText2Ids[i] })
                {
                    View.FindViewById<TextView>(id).Text = _currencies[i].GetString();
                }
            }

            if (_rates != null)
            {
                UpdateEquation();
                UpdateAmountViews();
            }
        }

        /// <summary>
        /// True when the user has at least one account in the given currency.
        /// </summary>
        private bool IsCurrencyHasAccount(AccountCurrency currency)
        {
            return (ApiService.User.Accounts.FirstOrDefault(x => x.AccountCurrency.Equals(currency)) != null);
        }

        /// <summary>
        /// Keeps a side's account if its currency still matches, otherwise takes the first account
        /// in the new currency, creating the two slots when none exist; First throws if no account
        /// matches, and the dialog's wallet checks run before this is reached.
        /// </summary>
        private void SelectAccountsByCurrencies()
        {
            if (_accounts == null)
            {
                _accounts = new Account[2];
            }
            for (int i = 0; i < _accounts.Length; i++)
            {
                if (_accounts[i] == null || _accounts[i].AccountCurrency != _currencies[i])
                {
                    SelectAccount(i, ApiService.User.Accounts.First(x => x.AccountCurrency == _currencies[i]));
                }
            }
        }
    }
}
