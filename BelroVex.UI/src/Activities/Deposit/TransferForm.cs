using System;
using System.Linq;
using Android.Widget;
using BelroVex.Common.Resources;
using BelroVex.UI.Dialogs;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel.CommonApiData;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.BelroVex.ValueCheckers;

namespace BelroVex.UI.Activities
{
    /// <summary>
    /// Base of the deposit and withdraw screens: an account picked from the user's accounts
    /// (transfer_account), an amount (transfer_amount), their checks, and the code card a
    /// withdrawal may ask for.
    /// </summary>
    public abstract class TransferForm : FormActivity, IVerifiable
    {
        public DataVerifier CheckerDictionary { get; set; }

        protected string AccountName
        {
            get { return Text(Resource.Id.transfer_account); }
        }

        protected decimal Amount
        {
            get { return Text(Resource.Id.transfer_amount).DecimalParse(); }
        }

        protected string Text(int id)
        {
            return FindViewById<TextView>(id).Text;
        }

        /// <summary>
        /// Starts the checks with the account and the amount, then submit runs on a click on
        /// transfer_submit once every check passes.
        /// </summary>
        protected void SetUpAccountAndAmount(Action submit)
        {
            this.InitVerifier();
            SetUpAccountPicker(account => true);
            this.SetUpChecker(new AccountChecker(), () => AccountName);
            this.SetUpChecker(new AmountChecker(), () => Text(Resource.Id.transfer_amount));
            FindViewById(Resource.Id.transfer_submit).Click += (sender, e) =>
            {
                if (this.StateIsValid())
                {
                    submit();
                }
            };
        }

        protected void SetUpRequired(params int[] ids)
        {
            foreach (var id in ids)
            {
                this.SetUpChecker(new EmptyStringChecker(Strings.ThisFieldCannotBeEmpty), () => Text(id));
            }
        }

        /// <summary>
        /// The filter runs at each click, so it may depend on what the screen learnt since.
        /// </summary>
        protected void SetUpAccountPicker(Func<Account, bool> filter)
        {
            var field = FindViewById<TextView>(Resource.Id.transfer_account);
            field.Click += (sender, e) =>
            {
                var accounts = ApiService.User.Accounts.Where(filter).ToList();
                if (accounts.Count == 0)
                {
                    PMApplication.ShowMessage(Resource.String.noWalletForSelectedCurrency);
                    return;
                }
                new SelectAccountDialog(this, account => field.Text = account.AccountName, accounts).Show();
            };
        }

        /// <summary>
        /// Asks for the codeword the server named; send passes it on with the operation and
        /// calls back with the server's answer. A rejected codeword clears the field for another
        /// try, an accepted one closes the dialog and goes to done.
        /// </summary>
        protected void ConfirmWithCodeCard(int number, int operation, Action<string, Action<SendCardCodeResponse>> send, Action<SendCardCodeResponse> done)
        {
            CodeCardDialog dialog = null;
            dialog = new CodeCardDialog(this, number, GetString(operation), code =>
            {
                DialogManager.ShowIndeterminateProgress();
                send(code, this.CheckResponseCurried<SendCardCodeResponse>(DialogManager, response =>
                {
                    dialog.Dismiss();
                    done(response);
                }, fail => dialog.FindViewById<EditText>(Resource.Id.codecardnumber).Text = ""));
            });
            dialog.Show();
        }
    }
}
