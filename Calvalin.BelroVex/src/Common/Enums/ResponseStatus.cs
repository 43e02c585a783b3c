/*
 * Values are explicit, so default(ResponseStatus) is Ok, not None.
 */
namespace Calvalin.BelroVex.Common.Enums
{
    public enum ResponseStatus
    {
        None = -999,

        RequestFail = -1,

        Ok = 0,

        SessionExpired = 1,

        RequestError = 2,

        InternalSystemError = 3
    }
}
