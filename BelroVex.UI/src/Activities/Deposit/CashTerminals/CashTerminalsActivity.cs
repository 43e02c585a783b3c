/*
 * Cash-terminal deposit screen. The account, the amount and a required phone number go to the
 * server in one order request, and the order it returns is written into the cash_order view as its
 * id, its minimum amount and its pay-before time.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.BelroVex.Common.ApiDataModel.TransferApiData;

namespace BelroVex.UI.Activities.Deposit.CashTerminals
{
    /// <summary>
    /// Orders a cash-terminal deposit into an account; the order to pay at a terminal is shown.
    /// </summary>
    [Activity(Icon = "@drawable/smalllogo_noback", Label = "@string/DepositCashTerminals", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/SherlockActionBarEmptyBg")]
    public class CashTerminalsActivity : TransferForm
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.deposit_cash_terminals);

            SetUpAccountAndAmount(() =>
            {
                DialogManager.ShowIndeterminateProgress();
                // The phone field is read only when the submit runs; the response reaches
                // ShowOrder through CheckResponseCurried.
                ApiService.DepositCashterminalOrder(AccountName, Amount, Text(Resource.Id.cash_phone),
                    this.CheckResponseCurried<CashTerminalOrder>(DialogManager, ShowOrder));
            });
            SetUpRequired(Resource.Id.cash_phone);
        }

        private void ShowOrder(CashTerminalOrder response)
        {
            var order = response.Order;
            // The CashTerminalOrder resource string takes three arguments in this order: the id,
            // the minimum amount and the deadline, formatted with the pattern that
            // CashTerminalOrder supplies.
            FindViewById<TextView>(Resource.Id.cash_order).Text = string.Format(GetString(Resource.String.CashTerminalOrder),
                order.Id, order.MinAmount, order.SendBefore.ToString(CashTerminalOrder.GetDateFormat()));
        }
    }
}
