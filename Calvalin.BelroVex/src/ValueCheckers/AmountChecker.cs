/*
 * Validates an amount string in two steps: the base decimal checks run first and any error from
 * them is returned, then any value at or below the configured minimum is rejected.
 */
using BelroVex.Common.Resources;
using Calvalin.BelroVex.Common;

namespace Calvalin.BelroVex.ValueCheckers
{
    public class AmountChecker : DecimalStringChecker
    {
        private readonly decimal _minimumValue;

        public AmountChecker(decimal minValue = 0)
        {
            _minimumValue = minValue;
        }

        public override ValueCheckResult GetValueError(string value)
        {
            var baseError = base.GetValueError(value);
            if (baseError != null && baseError.Status != ValueStatus.Correct)
            {
                return baseError;
            }

            // The bound is strict, so the minimum itself fails: with the default minimum 0, an
            // input parsing to 0 is rejected and one parsing to 1 passes.
            if (SafeParser.DecimalParse(value) <= _minimumValue)
            {
                return Incorrect(string.Format(Strings.AmountMustBeNotLessOrEqualThan, _minimumValue.DottedString()));
            }

            return Correct();
        }
    }
}
