/*
 * Two-step e-voucher deposit. Once the voucher number and code pass their checks, the activate
 * button asks the server to activate the voucher. ShowActivation stores the answer, shows its
 * amount and makes the amount, account and submit views visible. The submit then credits the
 * stored amount to the chosen account, and the account picker filters accounts by the voucher's
 * currency. The stored activation is the state that links both steps.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using BelroVex.Common.Resources;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.TransferApiData;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;

namespace BelroVex.UI.Activities.Deposit.Voucher
{
    /// <summary>
    /// Activates an e-voucher by its number and code, then credits it to an account of the
    /// voucher's currency.
    /// </summary>
    [Activity(Icon = "@drawable/smalllogo_noback", Label = "@string/DepositEVoucher", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/SherlockActionBarEmptyBg")]
    public class VoucherDepositActivity : TransferForm
    {
        /// <summary>
        /// Made visible together by ShowActivation, so the credit controls appear once a voucher
        /// has been activated.
        /// </summary>
        private static readonly int[] CreditViews = { Resource.Id.voucher_amount, Resource.Id.transfer_account, Resource.Id.transfer_submit };

        private EvoucherActivation _activation;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.deposit_voucher);

            this.InitVerifier();
            SetUpRequired(Resource.Id.voucher_number, Resource.Id.voucher_code);
            SetUpAccountPicker(account => account.AccountCurrency == _activation.Currency);

            FindViewById(Resource.Id.voucher_activate).Click += (sender, e) =>
            {
                if (this.StateIsValid())
                {
                    DialogManager.ShowIndeterminateProgress();
                    ApiService.DepositEvoucher(Text(Resource.Id.voucher_number), Text(Resource.Id.voucher_code),
                        this.CheckResponseCurried<EvoucherActivation>(DialogManager, ShowActivation));
                }
            };
            FindViewById(Resource.Id.transfer_submit).Click += (sender, e) => Credit();
        }

        private void ShowActivation(EvoucherActivation activation)
        {
            // Stored before the views are shown, because Credit reads its amount and the account
            // filter reads its currency.
            _activation = activation;
            FindViewById<TextView>(Resource.Id.voucher_amount).Text = Account.AmountToString(activation.Amount, activation.Currency);
            foreach (var id in CreditViews)
            {
                FindViewById(id).Visibility = ViewStates.Visible;
            }
        }

        private void Credit()
        {
            // An empty account stops here with a message. The amount sent is the activated one,
            // not anything the user typed.
            if (string.IsNullOrEmpty(AccountName))
            {
                PMApplication.ShowMessage(Strings.YouMustEnterAnAccount);
                return;
            }
            DialogManager.ShowIndeterminateProgress();
            // The screen closes through Finish once the success notice is dismissed.
            ApiService.ConfirmDepositEvoucher(AccountName, _activation.Amount, this.CheckResponseCurried<ApiResponse>(DialogManager,
                response => DialogManager.ShowNotificationModal(GetString(Resource.String.EVoucherDeposited), null, Finish)));
        }
    }
}
