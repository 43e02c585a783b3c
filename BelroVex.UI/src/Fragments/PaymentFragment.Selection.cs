using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using BelroVex.UI.Dialogs;
using BelroVex.UI.Helpers.Extensions;
using BelroVex.UI.Inflations;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.PaymentApiData;
using Calvalin.BelroVex.ValueCheckers;
using View = Android.Views.View;

namespace BelroVex.UI.Fragments
{
    public partial class PaymentFragment
    {
        /// <summary>
        /// Acts only on finger lift, like the payee field: the member picks one of the own accounts
        /// as the source.
        /// </summary>
        private void OnSrcAccountTouch(TextView fieldSelectResult, View.TouchEventArgs o)
        {
            if (o.Event.Action != MotionEventActions.Up)
            {
                return;
            }

            new SelectAccountDialog(Activity, account =>
            {
                _fromAccount = account;
                fieldSelectResult.Text = account.AccountName;
            }, ApiService.User.Accounts).Show();
        }

        /// <summary>
        /// A picked payee fills the payee label and the destination account. The footer row opens
        /// a form that adds a payee and picks it.
        /// </summary>
        private void ShowPayeeSelectionDialog(List<Payee> payees, TextView fieldSelectResult, TextView fieldValueResult)
        {
            var inflater = LayoutInflater.From(Activity);
            var dialog = new SelectionDialog<Payee>(Activity);
            dialog.SetAdapter(new SelectionDialogAdapter<Payee>(
                Activity,
                payees,
                inflater.CreatePayeeItemView,
                (payee, view) => inflater.FillPayeeItemView(payee, view),
                payee =>
                {
                    dialog.Dismiss();
                    SelectPayee(payee, fieldSelectResult, fieldValueResult);
                }));

            var footer = inflater.Inflate(Resource.Layout.payee_add_footer);
            footer.Click += (sender, e) => ShowAddPayeeDialog(fieldSelectResult, fieldValueResult);
            dialog.SetFooterView(footer).Show();
        }

        /// <summary>
        /// _payee is set before the destination text, so ResetPayeeField finds the account matching
        /// and leaves the payee label alone.
        /// </summary>
        private void SelectPayee(Payee payee, TextView fieldSelectResult, TextView fieldValueResult)
        {
            _payee = payee;
            fieldValueResult.Text = payee.Account;
            fieldSelectResult.Text = payee.Name;
        }

        private void ShowAddPayeeDialog(TextView fieldSelectResult, TextView fieldValueResult)
        {
            var dialog = new Dialog(Activity, Resource.Style.DialogTheme);
            dialog.SetContentView(Resource.Layout.payee_add_dialog);
            dialog.FindViewById<Button>(Resource.Id.addPayeeButton).Click += (sender, e) =>
            {
                var payee = new Payee
                {
                    Name = dialog.FindViewById<EditText>(Resource.Id.payeeName).Text,
                    Account = dialog.FindViewById<EditText>(Resource.Id.payeeAccount).Text,
                    Email = dialog.FindViewById<EditText>(Resource.Id.payeeEmail).Text,
                    PhoneFax = dialog.FindViewById<EditText>(Resource.Id.payeePhone).Text
                };

                // The name and a well-formed account are required; e-mail and phone may be empty.
                var error = new[]
                {
                    new EmptyStringChecker(Resources.GetString(Resource.String.EnterPayeeName)).GetValueError(payee.Name),
                    new AccountChecker().GetValueError(payee.Account)
                }.FirstOrDefault(result => result.Status == ValueStatus.Error);
                if (error != null)
                {
                    PMApplication.ShowMessage(error.ErrorMessage);
                    return;
                }

                DialogManager.ShowIndeterminateProgress();
                ApiService.AddPayee(payee.Name, payee.Account, payee.Email, payee.PhoneFax,
                    Activity.CheckResponseCurried<ApiResponse>(DialogManager, success =>
                    {
                        dialog.Dismiss();
                        SelectPayee(payee, fieldSelectResult, fieldValueResult);
                    }));
            };
            dialog.Show();
        }
    }
}
