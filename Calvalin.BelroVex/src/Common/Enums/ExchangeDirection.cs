/*
 * All twelve ordered pairs of the four currencies, written From_To; rate keys parse into these.
 */
namespace Calvalin.BelroVex.Common.Enums
{
    public enum ExchangeDirection
    {
        Usd_Eur,
        Usd_Gold,
        Usd_Btc,

        Eur_Usd,
        Eur_Gold,
        Eur_Btc,

        Gold_Usd,
        Gold_Eur,
        Gold_Btc,

        Btc_Usd,
        Btc_Eur,
        Btc_Gold
    }
}
