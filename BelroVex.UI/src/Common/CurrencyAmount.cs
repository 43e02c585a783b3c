/*
 * Pairs a decimal amount with its account currency in an immutable value, and formats it through
 * Account.AmountToString, adding a leading plus sign for positive amounts on request.
 */
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.BelroVex.Common.Enums;

namespace BelroVex.UI.Common
{
    public struct CurrencyAmount
    {
        public readonly AccountCurrency CurrencyType;
        public readonly decimal Amount;

        public CurrencyAmount(AccountCurrency currencyType, decimal currencyAmount)
        {
            CurrencyType = currencyType;
            Amount = currencyAmount;
        }

        public override string ToString()
        {
            return Account.AmountToString(Amount, CurrencyType);
        }

        public string ToStringWithSign()
        {
            // Only amounts above zero get a '+'; zero and negative amounts come back exactly as
            // ToString formats them.
            if (Amount > 0)
            {
                return "+" + ToString();
            }
            else
            {
                return ToString();
            }
        }
    }
}
