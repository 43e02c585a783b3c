/*
 * Checks that a string is present and parses as a decimal, mapping each kind of failure to its own
 * message.
 */
using System;
using BelroVex.Common.Resources;

namespace Calvalin.BelroVex.ValueCheckers
{
    public class DecimalStringChecker : BaseValueChecker<string>
    {
        public override ValueCheckResult GetValueError(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return Incorrect(Strings.EmptyAmountField);
            }

            // The parsed value is discarded and only the exception type matters: a format error
            // and an overflow each get a distinct message.
            try
            {
                Calvalin.BelroVex.Common.SafeParser.DecimalParse(value);
            }
            catch (FormatException)
            {
                return Incorrect(Strings.IncorrectAmount);
            }
            catch (OverflowException)
            {
                return Incorrect(Strings.TheAmountYouHaveEnteredIsTooBig);
            }

            return Correct();
        }
    }
}
