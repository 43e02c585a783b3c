/*
 * Holds two Android fragments: a payment form and an account view with a paged transaction
 * history. The payment form registers value checkers over its fields when its view is built, fills
 * the payee through a dialog fed from cached or freshly fetched payees, and, when the checks pass
 * and the currencies match, serializes the payment into an intent for the confirmation activity;
 * it clears itself when that activity returns OK. The account view requests its first transaction
 * page on creation, asks for more when the list is scrolled to its end, and listens for
 * account-update events between OnStart and OnStop. While a page request is pending, the scroll
 * handler is detached and _updateStarted is set, so only one request runs at a time.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using BelroVex.Common.Resources;
using BelroVex.UI.Activities;
using BelroVex.UI.Adapters;
using BelroVex.UI.Dialogs;
using BelroVex.UI.Fragments.Common;
using BelroVex.UI.Helpers.Extensions;
using BelroVex.UI.Inflations;
using BelroVex.UI.Listeners;
using Calvalin.Logging;
using Calvalin.BelroVex;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel.PaymentApiData;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.BelroVex.Common.Enums;
using Calvalin.BelroVex.ValueCheckers;
using View = Android.Views.View;
using BelroVex.UI.Common;

namespace BelroVex.UI.Fragments
{
    public partial class PaymentFragment : FragmentBase, IVerifiable
    {
        /// <summary>
        /// When set, OnCreateView shows its name in the source field. ProcessPayee compares its
        /// currency with the destination's and passes it to the confirmation screen.
        /// </summary>
        private Account _fromAccount;
        /// <summary>
        /// When set, its name fills the payee field, and ResetPayeeField compares its account with
        /// the typed destination.
        /// </summary>
        private Payee _payee;

        public DataVerifier CheckerDictionary { get; set; }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Needed so that OnOptionsItemSelected receives the clear action from the menu.
            HasOptionsMenu = true;
            Log.Trace();
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The clear action empties all four fields and consumes the event; every other item
            // goes to the base class.
            if (item.ItemId == Resource.Id.action_clear)
            {
                ClearFields();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Log.Trace();
            var view = inflater.Inflate(Resource.Layout.fragment_payment, null);

            // Runs before the SetUpChecker calls. Each of those pairs a checker with a lambda and
            // a resource string for the field. The lambdas capture the view and read the text when
            // validation runs, not now, so later edits are what get checked.
            this.InitVerifier();

            this.SetUpChecker(
                new AccountChecker(),
                () => view.FindViewById<TextView>(Resource.Id.payment_account_source_spinner).Text,
                Resources.GetString(Resource.String.src_account));

            // The source field gets a second check, an EmptyStringChecker built with an empty
            // string, reported with the unselected_source text.
            this.SetUpChecker(
                new EmptyStringChecker(""),
                () => view.FindViewById<TextView>(Resource.Id.payment_account_source_spinner).Text,
                Resources.GetString(Resource.String.unselected_source));

            this.SetUpChecker(
                new AccountChecker(),
                () => view.FindViewById<EditText>(Resource.Id.payment_destination_account).Text,
                Resources.GetString(Resource.String.src_account));

            this.SetUpChecker(
                new AccountChecker(),
                () => view.FindViewById<EditText>(Resource.Id.payment_destination_account).Text,
                Resources.GetString(Resource.String.unselected_source));

            this.SetUpChecker(
                new AmountChecker(0.0M),
                () => view.FindViewById<EditText>(Resource.Id.payment_amount).Text,
                Resources.GetString(Resource.String.payment_amount));


            // Puts the chosen source and payee names back into a freshly inflated view, for
            // example when the view is rebuilt while the fragment stays alive.
            if (_fromAccount != null)
            {
                view.FindViewById<TextView>(Resource.Id.payment_account_source_spinner).Text = _fromAccount.AccountName;
            }

            if (_payee != null)
            {
                view.FindViewById<TextView>(Resource.Id.payment_payee).Text = _payee.Name;
            }

            // The handlers look up fields through the fragment's View property at touch time, not
            // through the local view; by then OnCreateView has returned and View refers to this
            // layout.
            view.FindViewById<TextView>(Resource.Id.payment_account_source_spinner).Touch += (sender, e) =>
                OnSrcAccountTouch(
                    View.FindViewById<TextView>(Resource.Id.payment_account_source_spinner),
                    e);

            view.FindViewById<TextView>(Resource.Id.payment_payee).Touch += (sender, e) =>
                OnDstAccountTouch(
                    View.FindViewById<TextView>(Resource.Id.payment_payee),
                    View.FindViewById<EditText>(Resource.Id.payment_destination_account),
                    e);

            // These two handlers are named methods so that OnDestroyView can detach them; the
            // Touch lambdas above are not detached there.
            view.FindViewById<EditText>(Resource.Id.payment_destination_account).TextChanged += ResetPayeeField;
            view.FindViewById<Button>(Resource.Id.payment_processing_button).Click += ProcessPayee;

            // Only right-to-left layouts change the alignment and padding of the amount and
            // destination fields; left-to-right layouts keep the values from the layout file.
            if (LanguageSelector.IsRtl())
            {
                view.FindViewById<EditText>(Resource.Id.payment_amount).Gravity = GravityFlags.Right;
                view.FindViewById<EditText>(Resource.Id.payment_destination_account).Gravity = GravityFlags.Right;
                view.FindViewById<EditText>(Resource.Id.payment_amount).SetPadding(14, 11, 14, 0);
                view.FindViewById<EditText>(Resource.Id.payment_destination_account).SetPadding(14, 11, 14, 0);
            }

            return view;
        }

        public override void OnDestroyView()
        {
            // The handlers are removed before base.OnDestroyView, so the EditText and Button stop
            // calling into this fragment once its view is torn down.
            var root = View;
            root.FindViewById<EditText>(Resource.Id.payment_destination_account).TextChanged -= ResetPayeeField;
            root.FindViewById<Button>(Resource.Id.payment_processing_button).Click -= ProcessPayee;

            base.OnDestroyView();
        }

        private void ResetPayeeField(object sender, Android.Text.TextChangedEventArgs e)
        {
            // Once a payee is chosen, any edit that makes the destination differ from the payee's
            // account resets the payee label to empty_payee. If the text matches, the label stays;
            // _payee itself is never cleared here.
            if ((_payee != null) && (_payee.Account != e.Text.ToString()))
            {
                string empty = Resources.GetString(Resource.String.empty_payee);
                View.FindViewById<TextView>(Resource.Id.payment_payee).Text = empty;
            }
        }

        private void OnDstAccountTouch(TextView fieldSelectResult, TextView fieldValueResult, View.TouchEventArgs o)
        {
            // Only the finger-up action is handled, so one tap opens at most one dialog instead of
            // reacting to down and move events too.
            if (o.Event.Action == MotionEventActions.Up)
            {
                try
                {
                    // When the cache is null, the payees are fetched behind a progress dialog;
                    // otherwise the cached list is shown at once.
                    if (ApiService.GetCachedPayees() == null)
                    {
                        DialogManager.ShowIndeterminateProgress(Strings.LoadingPayees);
                        ApiService.GetPayees(
                            payeeList => GetPayeesCallback(payeeList, fieldSelectResult, fieldValueResult));
                    }
                    else
                    {
                        ShowPayeeSelectionDialog(ApiService.GetCachedPayees().Payees, fieldSelectResult, fieldValueResult);
                    }
                }
                catch (System.Exception ex)
                {
                    // Errors from the fetch or from the dialog setup are only logged, and the tap
                    // then has no visible effect.
                    Log.Error(ex.ToString());
                }
            }
        }

        private void GetPayeesCallback(PayeeList payeeList, TextView fieldSelectResult, TextView fieldValueResult)
        {
            // The selection dialog is shown from CheckResponse's success callback, using the list
            // this request returned.
            Activity.CheckResponse(
                DialogManager,
                payeeList,
                success =>
                {
                    ShowPayeeSelectionDialog(payeeList.Payees, fieldSelectResult, fieldValueResult);
                });
        }

        private void ProcessPayee(object sender, EventArgs e)
        {
            var src = View.FindViewById<TextView>(Resource.Id.payment_account_source_spinner).Text;
            var dst = View.FindViewById<EditText>(Resource.Id.payment_destination_account).Text;
            var amount = View.FindViewById<EditText>(Resource.Id.payment_amount).Text;

            // When StateIsValid reports false, the method stops and no confirmation intent is
            // started.
            if (!this.StateIsValid())
            {
                return;
            }

            // The destination currency comes from its account string and must equal the source
            // account's currency. For example, a source in one currency and a destination that
            // maps to another shows wrong_payee_currency instead of continuing.
            var accountCurrency = AccountCurrencyHelper.GetByAccountString(dst);
            if (_fromAccount.AccountCurrency == accountCurrency)
            {
                var intent = new Intent(Activity, typeof(PaymentConfirm));
                var content = new PaymentConfirmContent
                {
                    FromAccount = _fromAccount,
                    ToAccount = View.FindViewById<EditText>(Resource.Id.payment_destination_account).Text,
                    Amount = View.FindViewById<EditText>(Resource.Id.payment_amount).Text.DecimalParse()
                };

                // The extra's key is the content type's full, namespace-qualified name, and its
                // value is the JSON form of the source account, destination and parsed amount.
                var type = content.GetType();
                var jsonString = Serializer.SerializeObject(content);
                intent.PutExtra(type.ToString(), jsonString);

                // Request code 1; OnActivityResult does not look at the code and clears the form
                // on any OK result.
                StartActivityForResult(intent, 1);
            }
            else
            {
                PMApplication.ShowMessage(Resource.String.wrong_payee_currency);
            }
        }

        /// <summary>
        /// Restores the placeholder texts for source and payee and empties the destination and
        /// amount fields; _fromAccount and _payee are left as they are.
        /// </summary>
        private void ClearFields()
        {
            View.FindViewById<TextView>(Resource.Id.payment_account_source_spinner).Text =
                Resources.GetString(Resource.String.unselected_source);
            View.FindViewById<TextView>(Resource.Id.payment_payee).Text = Resources.GetString(Resource.String.empty_payee);
            View.FindViewById<EditText>(Resource.Id.payment_destination_account).Text = "";
            View.FindViewById<EditText>(Resource.Id.payment_amount).Text = "";
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (resultCode == (int)Result.Ok)
            {
                ClearFields();
            }
        }
    }


    public partial class AccountFragment : FragmentBase, IShowNotified
    {
        /// <summary>
        /// Page size used for every GetTransactions request, both the first one and the ones
        /// triggered by scrolling.
        /// </summary>
        private int _transactionsPerPage = 20;
        private TransactionAdapter _adapter;
        private View _footer;
        private View _header;
        /// <summary>
        /// Set from IsItAll of the last successful response; once true, reaching the end of the
        /// list no longer requests more.
        /// </summary>
        private bool _allTransactionsLoaded;
        /// <summary>
        /// True from the start of a scroll-triggered page request until RemoveFooterView clears it
        /// on the UI thread. A rebuilt view uses it to decide whether to show the loading footer.
        /// </summary>
        private bool _updateStarted;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            HasOptionsMenu = true;
            // The adapter is created once here and attached again in each OnCreateView, so loaded
            // transactions survive a rebuilt view.
            _adapter = new TransactionAdapter(Activity, new System.Collections.Generic.List<Transaction>());
            // The first page, starting at 1, is requested before any view exists; RemoveFooterView
            // checks View before touching the list.
            ApiService.GetTransactions(1, _transactionsPerPage, OnLoadTransactions);
        }

        public override void OnStart()
        {
            base.OnStart();
            // Removing before adding keeps each handler attached only once, however many times
            // OnStart runs; OnStop detaches both.
            ApiService.UserAccountsUpdated -= OnUpdateUserAccounts;
            ApiService.UserAccountsUpdated += OnUpdateUserAccounts;

            ApiService.UserAccountsUpdateFailed -= OnFailUpdateUserAccounts;
            ApiService.UserAccountsUpdateFailed += OnFailUpdateUserAccounts;
        }

        private void OnFailUpdateUserAccounts()
        {
            PMApplication.Post(() =>
            {
                DialogManager.Dismiss();
                PMApplication.ShowMessage(Strings.YouDontHaveConnectionToInternet);
            });

            // The message above is posted even when the view is gone; the steps below need the
            // view.
            if (View == null)
            {
                return;
            }

            // After a one-second delay the scroll handler is reattached. View is checked again
            // because the view may be destroyed during the wait.
            PMApplication.PostDelayed(() =>
            {
                if (View == null)
                {
                    return;
                }

                // Removed first, so a handler that is still attached is not added twice.
                View.FindViewById<ListView>(Resource.Id.activity_account_list).Scroll -= OnScrollList;
                View.FindViewById<ListView>(Resource.Id.activity_account_list).Scroll += OnScrollList;
            }, 1000);

            // Also clears _updateStarted, so a later scroll to the end can start a new page
            // request.
            RemoveFooterView();
        }

        public override void OnStop()
        {
            base.OnStop();
            ApiService.UserAccountsUpdated -= OnUpdateUserAccounts;
            ApiService.UserAccountsUpdateFailed -= OnFailUpdateUserAccounts;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.action_update:
                    DialogManager.ShowIndeterminateProgress(Strings.UpdatingAccountsAndHistory);
                    // The progress dialog stays up until OnUpdateUserAccounts or
                    // OnFailUpdateUserAccounts dismisses it.
                    ApiService.UpdateAccounts();
                    return true;
                case Resource.Id.action_settings:
                    Activity.StartActivity(typeof(SettingsActivity));
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        public void OnShow()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Log.Trace();
            var v = inflater.Inflate(Resource.Layout.fragment_account, null);
            _header = GetHeader();
            var listTransactions = v.FindViewById<ListView>(Resource.Id.activity_account_list);
            // The header is added before the adapter is assigned, as older Android ListView
            // versions require. The header and any footer then count in the TotalItemCount that
            // OnScrollList sees.
            listTransactions.AddHeaderView(_header);
            listTransactions.Adapter = _adapter;
            listTransactions.Scroll += OnScrollList;

            // A new footer is inflated for each view. It is attached only if a page request was
            // already running when the view was rebuilt.
            _footer = LayoutInflater.From(Activity).Inflate(Resource.Layout.footer_loading);

            if (_updateStarted)
            {
                listTransactions.AddFooterView(_footer);
            }
            return v;
        }

        private void BtnGeneratePasswordClick(object sender, EventArgs e)
        {
            Activity.StartActivity(typeof(PasswordGeneratorActivity));
        }

        /// <summary>
        /// The request code is ignored; any OK result, such as one from AddAccountActivity, resets
        /// the accounts group.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (resultCode == (int)Result.Ok)
            {
                ResetAccountsGroup();
            }
        }

        private void RemoveFooterView()
        {
            // Runs later on the UI thread. It resets _updateStarted even when there is no view,
            // and removes _footer from the list only when a view exists.
            PMApplication.Post(() =>
             {
                 _updateStarted = false;
                 if (View != null)
                 {
                     View.FindViewById<ListView>(Resource.Id.activity_account_list).RemoveFooterView(_footer);
                 }
             });
        }

        private void OnScrollList(object sender, AbsListView.ScrollEventArgs e)
        {
            // True when the last row, header and footer included, is visible. For example, 25
            // total items with the first visible at 15 and 10 visible. A connection, more data to
            // load and no request already running are also needed.
            if (e.TotalItemCount == e.FirstVisibleItem + e.VisibleItemCount
                && PMApplication.Connected
                && !_allTransactionsLoaded && !_updateStarted)
            {
                _updateStarted = true;
                var list = View.FindViewById<ListView>(Resource.Id.activity_account_list);
                // Detached so that repeated scroll events at the bottom cannot start more
                // requests; OnLoadTransactions or the update-failure path attaches it again.
                list.Scroll -= OnScrollList;
                _footer = LayoutInflater.From(Activity).Inflate(Resource.Layout.footer_loading);
                list.AddFooterView(_footer);
                // The next request starts at the adapter's current count with the same page size;
                // for example, 20 loaded items give GetTransactions(20, 20, ...).
                ApiService.GetTransactions(_adapter.Count, _transactionsPerPage, OnLoadTransactions);
            }
        }

        private void OnLoadTransactions(TransactionListWrapper transactionListWrapper)
        {
            // Queued first whatever the outcome, so the footer is removed and _updateStarted
            // cleared once the UI thread runs it.
            RemoveFooterView();
            Activity.CheckResponse(
                DialogManager,
                transactionListWrapper,
                transactionListWrapperSuccess =>
                {
                    _allTransactionsLoaded = transactionListWrapper.IsItAll;

                    // A successful response replaces the adapter's whole content rather than
                    // appending to it.
                    _adapter.Clear();

                    foreach (var transaction in transactionListWrapper.Transactions)
                    {
                        _adapter.Add(transaction);
                    }

                    // Scrolling is reattached only while a view exists and the response says more
                    // transactions remain; the failure branch applies the same rule.
                    if (View != null && !transactionListWrapper.IsItAll)
                    {
                        View.FindViewById<ListView>(Resource.Id.activity_account_list).Scroll += OnScrollList;
                    }
                },
                fail =>
                {
                    if (View != null && !transactionListWrapper.IsItAll)
                    {
                        View.FindViewById<ListView>(Resource.Id.activity_account_list).Scroll += OnScrollList;
                    }
                });
        }

        /// <summary>
        /// Handles a finished account update. On the UI thread it dismisses the progress, resets
        /// the accounts group, removes the footer, and refills the adapter from GetAllTransactions
        /// instead of from paged results. _allTransactionsLoaded is left unchanged.
        /// </summary>
        private void OnUpdateUserAccounts()
        {
            Log.Debug("============== OnUpdateUserAccounts");
            PMApplication.Post(() =>
            {
                DialogManager.Dismiss();
                ResetAccountsGroup();
                RemoveFooterView();
                _adapter.Clear();
                foreach (var transaction in ApiService.GetAllTransactions())
                {
                    _adapter.Add(transaction);
                }
            });
        }

        private void AddAccountClick(object sender, EventArgs e)
        {
            var addIntent = new Intent(Activity, typeof(AddAccountActivity));
            StartActivityForResult(addIntent, 1);
        }
    }
}
