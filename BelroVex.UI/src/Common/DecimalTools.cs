/*
 * Parses user-entered decimal text with invariant-culture rules, returning null instead of
 * throwing when the text is not a number.
 */
using System.Globalization;

namespace BelroVex.UI.Common
{
    public static class DecimalTools
    {
        public static decimal? Parse(string input)
        {
            decimal result;
            // With the invariant culture, '.' is the decimal point and ',' the thousands
            // separator, so ' 1,234.5 ' and '12-' (which gives -12) parse. Exponents, parentheses
            // and currency symbols are not allowed, and null input also yields null.
            if (decimal.TryParse(input,
                NumberStyles.AllowDecimalPoint |
                NumberStyles.AllowLeadingSign |
                NumberStyles.AllowTrailingSign |
                NumberStyles.AllowLeadingWhite |
                NumberStyles.AllowTrailingWhite |
                NumberStyles.AllowThousands,
                CultureInfo.InvariantCulture,
                out result))
            {
                return result;
            }

            return null;
        }
    }
}
