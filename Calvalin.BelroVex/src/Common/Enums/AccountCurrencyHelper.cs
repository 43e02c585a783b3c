using System.Collections.Generic;
using System.Linq;

namespace Calvalin.BelroVex.Common.Enums
{
    public static class AccountCurrencyHelper
    {
        /// <summary>
        /// Display names in enum value order, so a picker index is the enum value.
        /// </summary>
        public static readonly Dictionary<AccountCurrency, string> DisplayNames = new Dictionary<AccountCurrency, string>
        {
            { AccountCurrency.Usd, "USD" },
            { AccountCurrency.Eur, "EUR" },
            { AccountCurrency.Gold, "Gold" },
            { AccountCurrency.Btc, "BTC" },
        };

        public static string GetString(this AccountCurrency currency)
        {
            return DisplayNames[currency];
        }

        /// <summary>
        /// The currency whose name starts with the account's first letter, e.g. U123 is Usd.
        /// Throws for an account that starts with no currency letter.
        /// </summary>
        public static AccountCurrency GetByAccountString(string account)
        {
            var letter = char.ToUpper(account[0]);
            return DisplayNames.Keys.First(currency => currency.ToString()[0] == letter);
        }
    }
}
