/*
 * Checks an account string: blank input fails with one localized message, and otherwise the first
 * character, ignoring case, must be one of the four letters below and the rest must parse as a
 * long. Errors come back through Incorrect and success through Correct.
 */
using BelroVex.Common.Resources;

namespace Calvalin.BelroVex.ValueCheckers
{
    public class AccountChecker : BaseValueChecker<string>
    {
        private const char UsdChar = 'U';
        private const char EurChar = 'E';
        private const char GoldChar = 'G';
        private const char BtcChar = 'B';

        public override ValueCheckResult GetValueError(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Incorrect(Strings.YouMustEnterAnAccount);
            }
            // Upper-casing lets lower-case prefixes like "u" pass the letter test.
            value = value.ToUpper();
            long number;
            // Everything after the letter must parse as a number.
            if (value.Length < 2 || (value[0] != UsdChar && value[0] != EurChar && value[0] != GoldChar && value[0] != BtcChar) || !long.TryParse(value.Substring(1), out number))
            {
                // For example "u12" passes, while "U", "X12" and "U1a" all end up here.
                return Incorrect(Strings.IncorrectAccountString);
            }

            return Correct();
        }
    }
}
