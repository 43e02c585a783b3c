using System.Text.RegularExpressions;
using BelroVex.Common.Resources;
using Calvalin.BelroVex.ValueCheckers;

namespace BelroVex.UI.Helpers
{
    public class EmailChecker : BaseValueChecker<string>
    {
        /// <summary>
        /// One "@" with a non-empty name before it and a dotted domain after it, no spaces.
        /// </summary>
        public override ValueCheckResult GetValueError(string value)
        {
            if (string.IsNullOrWhiteSpace(value) || !Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
            {
                return Incorrect(Strings.IncorrectEmail);
            }

            return Correct();
        }
    }
}
