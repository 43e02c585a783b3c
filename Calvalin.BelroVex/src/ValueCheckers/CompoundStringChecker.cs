/*
 * Runs string validators in the order they were added and reports the first result whose status is
 * not Correct, so later checkers never run once one fails.
 */
using System.Collections.Generic;

namespace Calvalin.BelroVex.ValueCheckers
{
    public class CompoundStringChecker : BaseValueChecker<string>
    {
        private readonly List<BaseValueChecker<string>> _checkers;

        public CompoundStringChecker()
        {
            _checkers = new List<BaseValueChecker<string>>();
        }

        public void AddChecker(BaseValueChecker<string> checker)
        {
            // Null checkers are dropped rather than stored.
            if (checker == null)
            {
                return;
            }

            _checkers.Add(checker);
        }

        public override ValueCheckResult GetValueError(string value)
        {
            foreach (var checker in _checkers)
            {
                var valueCheckResult = checker.GetValueError(value);
                if (valueCheckResult.Status != ValueStatus.Correct)
                {
                    return valueCheckResult;
                }
            }

            // Reached when every checker passed, including when none were added.
            return Correct();
        }
    }
}
