/*
 * Rejects a string containing any non-digit character; an empty string contains none and therefore
 * passes as Correct.
 */
using System.Linq;
using BelroVex.Common.Resources;

namespace Calvalin.BelroVex.ValueCheckers
{
    public class DigitStringChecker : BaseValueChecker<string>
    {
        public override ValueCheckResult GetValueError(string value)
        {
            if (value.FirstOrDefault(ch => !char.IsDigit(ch)) != default(char))
            {
                return Incorrect(Strings.InputStringMustContainOnlyDigits);
            }

            return Correct();
        }
    }
}
