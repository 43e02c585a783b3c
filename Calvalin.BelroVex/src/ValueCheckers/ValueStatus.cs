/*
 * Ok and Invalid alias Correct and Error, so each pair compares equal; default is Correct.
 */
namespace Calvalin.BelroVex.ValueCheckers
{
    public enum ValueStatus
    {
        Correct,
        Error,
        Ok = Correct,
        Invalid = Error
    }
}
