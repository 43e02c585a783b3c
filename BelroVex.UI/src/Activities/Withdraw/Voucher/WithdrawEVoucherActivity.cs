/*
 * E-voucher withdrawal screen. Submitting the account and amount orders a voucher, and ShowVoucher
 * writes the answer into voucher_result. When the server asks for a code card, the code is sent
 * with the amount plus the fee, and the result is rewritten with the voucher the confirmation
 * returns. LoadVouchers fills the list of ordered vouchers on start and after each finished order.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using BelroVex.UI.Adapters;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.BelroVex.Common.ApiDataModel.TransferApiData;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;

namespace BelroVex.UI.Activities.Withdraw.Voucher
{
    /// <summary>
    /// Orders an e-voucher paid from an account and shows its number and code, under the list of
    /// the vouchers ordered so far.
    /// </summary>
    [Activity(Icon = "@drawable/smalllogo_noback", Label = "@string/WithdrawEVoucher", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/SherlockActionBarEmptyBg")]
    public class WithdrawEVoucherActivity : TransferForm
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.withdraw_voucher);

            SetUpAccountAndAmount(() =>
            {
                // The account and amount are captured before the call, so a later card-code step
                // uses the values that were submitted, not whatever the fields hold by then.
                var account = AccountName;
                var amount = Amount;
                DialogManager.ShowIndeterminateProgress();
                ApiService.WithdrawEVoucher(account, amount, this.CheckResponseCurried<WithdrawedEVoucher>(DialogManager,
                    response => ShowVoucher(response, account, amount)));
            });
            LoadVouchers();
        }

        /// <summary>
        /// Over the limit the voucher comes only after the codeword the server asks for.
        /// </summary>
        private void ShowVoucher(WithdrawedEVoucher response, string account, decimal amount)
        {
            var result = FindViewById<TextView>(Resource.Id.voucher_result);
            result.Text = response.ToString();
            // Zero or below means the voucher is final, so only the list is refreshed.
            if (response.CodeCardNumber <= 0)
            {
                LoadVouchers();
                return;
            }
            ConfirmWithCodeCard(response.CodeCardNumber, Resource.String.WithdrawEVoucherOperation,
                (code, callback) => ApiService.EVoucherCardcode(code, response.OperationId, account, amount + response.Fee, callback),
                confirmed =>
                {
                    // The confirmed voucher replaces the one from the first answer, so ToString
                    // shows the voucher that was issued.
                    response.EVoucher = confirmed.EVOucher;
                    result.Text = response.ToString();
                    LoadVouchers();
                });
        }

        private void LoadVouchers()
        {
            // Null is passed instead of DialogManager because no progress dialog is opened for
            // this load; each load replaces the list's adapter with a new one.
            ApiService.GetEVoucherList(this.CheckResponseCurried<OrderedEVouchers>(null, response =>
                FindViewById<ListView>(Resource.Id.voucher_list).Adapter = new ArrayAdapterCustomView<EVoucher>(
                    this, Resource.Layout.item_transfer, response.EvoucherList, FillVoucherView)));
        }

        private static void FillVoucherView(EVoucher voucher, View view)
        {
            // "g" is the general short date and time pattern of the current culture.
            view.FindViewById<TextView>(Resource.Id.textview_date).Text = voucher.OrderedDateTime.ToString("g");
            view.FindViewById<TextView>(Resource.Id.textview_description).Text = voucher.ToString();
            view.FindViewById<TextView>(Resource.Id.textview_amount).Text = Account.AmountToString(voucher.Amount, voucher.Currency);
        }
    }
}
