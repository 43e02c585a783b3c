/*
 * Holds a user's profile and accounts, XML-serializable, with lookups over the Accounts list.
 * Accounts are tied to a currency only by the first letter of the account name. That letter is
 * compared, ignoring case, with the first letter of the currency enum name. Membership checks
 * compare full account names, also ignoring case. A null or empty Accounts list makes both lookups
 * return nothing rather than throw.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Calvalin.BelroVex.Common.Enums;

namespace Calvalin.BelroVex.Common.ApiDataModel.UserApiData
{
    public class User
    {
        [XmlElement] public string UserAccountName { get; set; }
        [XmlElement] public string UserName { get; set; }
        [XmlElement] public string City { get; set; }
        [XmlElement] public string Address { get; set; }
        [XmlElement] public int Country { get; set; }
        [XmlElement] public string ZipOrPostalCode { get; set; }
        [XmlElement] public string Email { get; set; }
        [XmlElement] public string PhoneOrFax { get; set; }
        [XmlArrayItem(Type = typeof (Account))] public List<Account> Accounts { get; set; }
        [XmlElement] public int AdditionalAccountCount { get; set; }

        /// <summary>
        /// Results follow the order of the currencies, then the order of Accounts. An account is
        /// added once per matching currency, so passing the same currency twice, or two currencies
        /// with the same first letter, yields duplicates.
        /// </summary>
        public List<Account> GetAccountsByCurrency(params AccountCurrency[] currencies)
        {
            var accountsByCurrency = new List<Account>();
            if (Accounts == null || Accounts.Count == 0)
            {
                return accountsByCurrency;
            }

            foreach (var currency in currencies)
            {
                var curr = currency.ToString("G").ToUpper()[0];
                foreach (var account in Accounts)
                {
                    // Accounts with null or empty names are skipped, since they have no first
                    // letter to compare.
                    if (!String.IsNullOrEmpty(account.AccountName) && account.AccountName.ToUpper()[0] == curr)
                    {
                        accountsByCurrency.Add(account);
                    }
                }
            }

            return accountsByCurrency;
        }

        public bool IsUserAccount(string account)
        {
            // The account argument must not be null, because it is lowercased before Accounts is
            // checked. The method stops at the first name that matches.
            account = account.ToLower();
            if (Accounts == null)
            {
                return false;
            }
            foreach (var currentAccount in Accounts)
            {
                if (currentAccount.AccountName.ToLower() == account)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
