/*
 * Accepts an int of zero or more and returns the stored message for any negative value, such as
 * -1.
 */
namespace Calvalin.BelroVex.ValueCheckers
{
    public class SpinnerChecker : PredifinedMessage<int>
    {
        public SpinnerChecker(string notselectedMessage) : base(notselectedMessage)
        {
        }

        public override ValueCheckResult GetValueError(int value)
        {
            if (value >= 0)
            {
                return Correct();
            }

            return Incorrect(_message);
        }
    }
}
