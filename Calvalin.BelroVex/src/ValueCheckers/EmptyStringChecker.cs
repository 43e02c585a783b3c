/*
 * Rejects null, empty or whitespace-only strings with the message given at construction; any other
 * string passes.
 */
namespace Calvalin.BelroVex.ValueCheckers
{
    public class EmptyStringChecker : PredifinedMessage<string>
    {
        public EmptyStringChecker(string emptyStringError) : base(emptyStringError)
        {
        }

        public override ValueCheckResult GetValueError(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                return Correct();
            }
            
            return Incorrect(_message);
        }
    }
}
