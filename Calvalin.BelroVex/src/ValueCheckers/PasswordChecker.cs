/*
 * Requires a password of 1 to 100 characters; unlike the other checkers, whitespace-only input
 * counts as present here.
 */
using BelroVex.Common.Resources;

namespace Calvalin.BelroVex.ValueCheckers
{
    public class PasswordChecker : BaseValueChecker<string>
    {
        public override ValueCheckResult GetValueError(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return Incorrect(Strings.YouMustSpecifyYourAccountPassword);
            }

            const int MaximumPasswordLength = 100;
            // A 100-character password passes, while 101 characters is rejected.
            if (value.Length > MaximumPasswordLength)
            {
                return Incorrect(Strings.MaximumPasswordLengthIsSetToCharacters);
            }

            return Correct();
        }
    }
}
