/*
 * Deposit version of the bank-wire first step. The shared form is built from the deposit layout,
 * and submitting sends a DepositBankwireData filled from the form. The server's fee and exchangers
 * then open the deposit BankWireStep2.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.BelroVex.Common.ApiDataModel.TransferApiData;

namespace BelroVex.UI.Activities.Deposit.BankWire
{
    [Activity(Icon = "@drawable/smalllogo_noback", Label = "@string/DepositBankWire", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/SherlockActionBarEmptyBg")]
    public class BankWireStep1 : BankWireForm
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetUpBankWireForm(Resource.Layout.deposit_bankwire);
        }

        protected override void Send()
        {
            ApiService.DepositBankwire(Fill(new DepositBankwireData()), this.CheckResponseCurried<PreDepositBankwire>(DialogManager,
                response => ShowExchangers(typeof(BankWireStep2), response.Fee, response.Exchangers)));
        }
    }
}
