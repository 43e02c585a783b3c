/*
 * Maps a pair of account currencies to an ExchangeDirection member by joining their names with "_"
 * and parsing the result as an enum name, so argument order picks the direction.
 */
using System;
using System.Linq;
using BelroVex.Common.Android;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.BelroVex.Common.Enums;

namespace BelroVex.UI
{
    public static class ExchangeDirectionHelper
    {
        public static ExchangeDirection GetDirection(params Account[] accounts)
        {
            Assert.True(accounts.Length == 2);
            return GetDirection(accounts.Select(x => x.AccountCurrency).ToArray());
        }

        public static ExchangeDirection GetDirection(params AccountCurrency[] currencies)
        {
            Assert.True(!currencies.SameElements());
            // For example, currencies A and B give "A_B". A pair with no matching member makes
            // Enum.Parse throw ArgumentException.
            var directionString = string.Join("_", currencies);

            return (ExchangeDirection) Enum.Parse(typeof(ExchangeDirection), directionString);
        }
    }
}
