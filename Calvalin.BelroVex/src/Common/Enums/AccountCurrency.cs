/*
 * Four account currencies; their names match the parts of ExchangeDirection values.
 */
namespace Calvalin.BelroVex.Common.Enums
{
    public enum AccountCurrency
    {
        Usd,
        Eur,
        Gold,
        Btc
    }
}
