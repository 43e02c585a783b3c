/*
 * Deposit version of the bank-wire second step: the chosen primary exchanger and the optional
 * secondary one go to the server, and a successful answer leads to Done, which shows the order
 * notice and closes both steps.
 */
using Android.App;
using Android.Content.PM;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.TransferApiData;

namespace BelroVex.UI.Activities.Deposit.BankWire
{
    [Activity(Icon = "@drawable/smalllogo_noback", Label = "@string/DepositBankWire", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/SherlockActionBarEmptyBg")]
    public class BankWireStep2 : BankWireExchangers
    {
        protected override void Send(Exchanger primary, Exchanger secondary)
        {
            ApiService.DepositBankwire2(primary, secondary, this.CheckResponseCurried<ApiResponse>(DialogManager, response => Done()));
        }
    }
}
