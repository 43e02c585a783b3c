/*
 * Fills the deposit menu with four options, setting once in the constructor four display strings
 * in ItemNames and four activity types in ActivityTypes, listed in the same order for the
 * inherited list fragment to use.
 */
using BelroVex.Common.Resources;
using BelroVex.UI.Activities.Deposit.BankWire;
using BelroVex.UI.Activities.Deposit.CashTerminals;
using BelroVex.UI.Activities.Deposit.Voucher;

namespace BelroVex.UI.Fragments
{
    public class DepositFragment : ActivityListFragment
    {
        public DepositFragment()
        {
            ItemNames = new[]
            {
                Strings.CashTerminals,
                Strings.Bank_Wire,
                Strings.eVoucher,
                Strings.CertifiedPartners
            };

            ActivityTypes = new[]
            {
                typeof(CashTerminalsActivity),
                typeof(BankWireStep1),
                typeof(VoucherDepositActivity),
                typeof(Activities.PartnersActivity)
            };
        }
    }
}
