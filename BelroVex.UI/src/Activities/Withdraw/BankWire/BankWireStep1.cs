/*
 * Withdrawal version of the bank-wire first step. Besides the shared form, it requires the bank's
 * name, SWIFT and account, and sends them with the shared fields. The server's fee and exchangers
 * open the withdrawal BankWireStep2.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.BelroVex.Common.ApiDataModel.TransferApiData;

namespace BelroVex.UI.Activities.Withdraw.BankWire
{
    [Activity(Icon = "@drawable/smalllogo_noback", Label = "@string/WithdrawBankWire", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/SherlockActionBarEmptyBg")]
    public class BankWireStep1 : BankWireForm
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetUpBankWireForm(Resource.Layout.withdraw_bankwire);
            SetUpRequired(Resource.Id.bank_name, Resource.Id.bank_swift, Resource.Id.bank_account);
        }

        protected override void Send()
        {
            // The bank fields are set in the initializer, and Fill adds the account, amount and
            // countries to the same object.
            var data = Fill(new WithdrawBankwireData
            {
                BankName = Text(Resource.Id.bank_name),
                Swift = Text(Resource.Id.bank_swift),
                BankAccount = Text(Resource.Id.bank_account)
            });
            ApiService.WithdrawBankwire(data, this.CheckResponseCurried<PreWithdrawBankwireResponse>(DialogManager,
                response => ShowExchangers(typeof(BankWireStep2), response.Fee, response.Exchangers)));
        }
    }
}
