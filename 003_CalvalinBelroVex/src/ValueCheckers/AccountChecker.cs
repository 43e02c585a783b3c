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
            // The parse starts at index 2, so the second character is never checked; "U1234"
            // parses "234", and a two-character value parses an empty string and fails.
            if (value.Length < 2 || (value[0] != UsdChar && value[0] != EurChar && value[0] != GoldChar && value[0] != BtcChar) || !long.TryParse(value.Substring(2), out number))
            {
                return Incorrect(Strings.IncorrectAccountString);
            }

            return Correct();
        }
    }
}
