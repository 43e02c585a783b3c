using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using BelroVex.UI.Inflations;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;

namespace BelroVex.UI.Dialogs
{
    /// <summary>
    /// Lists the given accounts with their balances; a tap closes the list and hands the account
    /// to the caller.
    /// </summary>
    public class SelectAccountDialog : SelectionDialog<Account>
    {
        public SelectAccountDialog(Context context, Action<Account> selectAction, List<Account> accounts)
            : base(context)
        {
            var inflater = LayoutInflater.From(context);
            SetAdapter(new SelectionDialogAdapter<Account>(
                context,
                accounts,
                inflater.CreateAccountItemView,
                (account, view) => inflater.FillAccountItemView(account, view),
                account =>
                {
                    Dismiss();
                    selectAction(account);
                }));
        }
    }
}
