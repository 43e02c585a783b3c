using System.Globalization;
using System.Xml.Serialization;
using Calvalin.BelroVex.Common.Enums;

namespace Calvalin.BelroVex.Common.ApiDataModel.UserApiData
{
    /// <summary>
    /// A wallet account. The currency follows from the first letter of the account name.
    /// </summary>
    public class Account
    {
        [XmlElement] public string AccountName { get; set; }
        [XmlElement] public decimal Amount { get; set; }

        [IgnoreValidation]
        public AccountCurrency AccountCurrency
        {
            get { return AccountCurrencyHelper.GetByAccountString(AccountName); }
        }

        [IgnoreValidation]
        public string AmountString
        {
            get { return AmountToString(Amount, AccountCurrency); }
        }

        /// <summary>
        /// Two decimals, or up to eight for Gold and Btc (as the server keeps them), with a dot,
        /// then the currency name.
        /// </summary>
        public static string AmountToString(decimal amount, AccountCurrency currency)
        {
            var format = currency == AccountCurrency.Btc || currency == AccountCurrency.Gold ? "0.00######" : "0.00";
            return amount.ToString(format, CultureInfo.InvariantCulture) + " " + currency.GetString();
        }
    }
}
