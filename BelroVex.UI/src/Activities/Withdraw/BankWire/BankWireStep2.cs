/*
 * Withdrawal version of the bank-wire second step. It sends the chosen exchangers with the account
 * and with the amount plus the fee. If the server names a code card, it asks for that card's code
 * before finishing.
 */
using System.Linq;
using Android.App;
using Android.Content.PM;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.BelroVex.Common.ApiDataModel.TransferApiData;

namespace BelroVex.UI.Activities.Withdraw.BankWire
{
    [Activity(Icon = "@drawable/smalllogo_noback", Label = "@string/WithdrawBankWire", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/SherlockActionBarEmptyBg")]
    public class BankWireStep2 : BankWireExchangers
    {
        /// <summary>
        /// Over the limit the server asks for a codeword before the order is placed. The fee is
        /// charged on top of the amount.
        /// </summary>
        protected override void Send(Exchanger primary, Exchanger secondary)
        {
            // First throws if no cached account has the name carried over from step one; the
            // account object itself goes into the call.
            var account = ApiService.User.Accounts.First(a => a.AccountName == AccountName);
            // The fee is added here: amount 100 with fee 2.5 sends 102.5, and the same total goes
            // with the card code.
            var amount = Amount + Intent.GetSavedDecimal(FeeId);
            ApiService.WithdrawBankwire2(primary, secondary, account, amount, this.CheckResponseCurried<WithdrawBankwireResponse>(DialogManager, response =>
            {
                // Zero or below means no codeword is needed and the order is already placed.
                if (response.CodeCardNumber <= 0)
                {
                    Done();
                    return;
                }
                ConfirmWithCodeCard(response.CodeCardNumber, Resource.String.WithdrawBankWireOperation,
                    (code, callback) => ApiService.WithdrawBankwireCardcode(code, response.OperationId, account.AccountName, amount, callback),
                    confirmed => Done());
            }));
        }
    }
}
