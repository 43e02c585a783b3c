/*
 * Login stages, Error first, so a default value of 0 means Error.
 */
namespace Calvalin.BelroVex.Common.Enums
{
    public enum LoginProcessStep
    {
        Error,
        Login,
        PinCodes,
        Complete
    }
}
