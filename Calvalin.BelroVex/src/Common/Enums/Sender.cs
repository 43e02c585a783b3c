/*
 * User is an alias holding Customer's value, so both compare equal.
 */
namespace Calvalin.BelroVex.Common.Enums
{
    public enum Sender
    {
        Customer,

        Support,

        User = Customer
    }
}
