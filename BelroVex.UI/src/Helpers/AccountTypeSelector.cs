using System;
using System.Collections.Generic;
using System.Linq;
using BelroVex.Common.Resources;
using Calvalin.BelroVex.Common.Enums;

namespace BelroVex.UI.Helpers
{
    /// <summary>
    /// Display names of the account types for the sign-up list, and the way back from a name.
    /// </summary>
    public static class AccountTypeSelector
    {
        private static Dictionary<AccountType, string> DisplayNames
        {
            get
            {
                return new Dictionary<AccountType, string>
                {
                    { AccountType.Personal, Strings.Personal },
                    { AccountType.Business, Strings.Business }
                };
            }
        }

        /// <summary>
        /// The names come from Strings, which follow the UI culture LanguageSelector.ChangeLanguage
        /// set for the chosen language; they are read on each call so a language change shows.
        /// </summary>
        public static string[] GetListDisplayName(Language language)
        {
            return DisplayNames.Values.ToArray();
        }

        /// <summary>
        /// The exact inverse of GetListDisplayName; any other name throws.
        /// </summary>
        public static AccountType GetAccountTypeByDisplayName(string displayName)
        {
            return DisplayNames.First(x => x.Value == displayName).Key;
        }
    }
}
