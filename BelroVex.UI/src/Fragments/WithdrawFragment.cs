/*
 * Lists three withdrawal options: bank wire, e-voucher and certified partners. Each opens its own
 * activity through the button list built by ActivityListFragment.
 */
using Android.Views;
using BelroVex.UI.Activities.Withdraw;
using BelroVex.Common.Resources;
using BelroVex.UI.Activities.Withdraw.BankWire;
using BelroVex.UI.Activities;
using BelroVex.UI.Activities.Withdraw.Voucher;

namespace BelroVex.UI.Fragments
{
    public class WithdrawFragment : ActivityListFragment
    {
        public WithdrawFragment()
        {
            ItemNames = new[] {Strings.Bank_Wire, Strings.eVoucher, Strings.CertifiedPartners};

            // The order must match ItemNames: the button at index i starts the type at index i.
            ActivityTypes = new[] {typeof(BankWireStep1), typeof(WithdrawEVoucherActivity), typeof(PartnersActivity)};
        }
    }
}
