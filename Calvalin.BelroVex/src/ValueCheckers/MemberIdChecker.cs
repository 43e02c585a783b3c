/*
 * Validates a member id string in three stages: it must be present, made only of digits, and then
 * parseable as an int.
 */
using BelroVex.Common.Resources;

namespace Calvalin.BelroVex.ValueCheckers
{
    public class MemberIdChecker : BaseValueChecker<string>
    {
        public override ValueCheckResult GetValueError(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Incorrect(Strings.YouMustSpecifyYourMemberId);
            }

            foreach (var c in value)
            {
                if (!char.IsDigit(c))
                {
                    return Incorrect(Strings.MemberIdMustContainOnlyDigits);
                }
            }
            // Digits alone do not guarantee this parse: "3000000000" passes the loop but exceeds
            // the int range and fails here.
            var intValue = 0;
            if (!int.TryParse(value, out intValue))
            {
                return Incorrect(Strings.IncorrectMemberId);
            }

            return Correct();
        }
    }
}
