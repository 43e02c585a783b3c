using Android.Views;
using BelroVex.UI.Inflations;

namespace BelroVex.UI.Fragments
{
    public partial class AccountFragment
    {
        /// <summary>
        /// The header above the transactions: the member's accounts with their balances, and the
        /// buttons that add an account and open the password generator.
        /// </summary>
        private View GetHeader()
        {
            _header = LayoutInflater.From(Activity).Inflate(Resource.Layout.account_header);
            _header.FindViewById(Resource.Id.addAccountButton).Click += AddAccountClick;
            _header.FindViewById(Resource.Id.generatePasswordButton).Click += BtnGeneratePasswordClick;
            ResetAccountsGroup();
            return _header;
        }

        /// <summary>
        /// Rebuilds the account rows from the service's current accounts, e.g. after an update or
        /// a new account. The header's own context is used, since this may run after a post.
        /// </summary>
        private void ResetAccountsGroup()
        {
            if (_header == null)
            {
                return;
            }

            var group = _header.FindViewById<ViewGroup>(Resource.Id.accountsGroup);
            var inflater = LayoutInflater.From(_header.Context);
            group.RemoveAllViews();
            foreach (var account in ApiService.User.Accounts)
            {
                group.AddView(inflater.CreateAccountItemViewNonClickable(account));
            }
        }
    }
}
