/*
 * Outcome of a check: the parameterless constructor marks it Correct with a null message, the
 * other marks it Error with the given message, and both stay fixed afterwards.
 */
namespace Calvalin.BelroVex.ValueCheckers
{
    public class ValueCheckResult
    {
        public ValueCheckResult()
        {
            Status = ValueStatus.Correct;
        }

        public ValueCheckResult(string errorMessage)
        {
            Status = ValueStatus.Error;
            ErrorMessage = errorMessage;
        }
        
        public ValueStatus Status { get; private set; }
        public string ErrorMessage { get; private set; }
    }
}
