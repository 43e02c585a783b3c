/*
 * Account kinds; Personal is 0 and Business is 1 by declaration order.
 */
namespace Calvalin.BelroVex.Common.Enums
{
    public enum AccountType
    {
        Personal,
        Business,
    }
}
