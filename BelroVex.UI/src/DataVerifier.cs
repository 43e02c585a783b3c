/*
 * Collects validation rules, each pairing a string checker with a function that reads the current
 * value, and runs them in the order they were registered. StateIsValid reads each value only at
 * check time and stops at the first invalid one. It then posts that rule's message as a toast
 * through the application's handler.
 */
using System;
using System.Collections.Generic;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.ValueCheckers;

namespace BelroVex.UI
{
    public class DataVerifier
    {
        private IList<VerifiedContext> _checkers;

        public DataVerifier()
        {
            _checkers = new List<VerifiedContext>();
        }

        /// <summary>
        /// valueSelector is stored, not invoked, so the value checked is whatever it returns when
        /// StateIsValid runs.
        /// </summary>
        public void SetUpChecker(BaseValueChecker<string>checker, Func<string> valueSelector ,string errorMessage = null)
        {
            _checkers.Add(new VerifiedContext(checker, valueSelector, errorMessage));
        }

        public bool StateIsValid()
        {
            foreach (var context in _checkers)
            {
                var check = context.Checker.GetValueError(context.ValueSelector());
                if (check.Status == ValueStatus.Invalid)
                {
                    // A message given at setup overrides the checker's own. The toast is queued on
                    // the application's handler and is dropped if that handler does not exist yet.
                    PMApplication.Post(()=> PMApplication.ShowMessage(context.ErrorMessage ?? check.ErrorMessage));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Holds one registered rule; its position in the list decides which error the user sees
        /// when several fail.
        /// </summary>
        private struct VerifiedContext
        {
            public readonly BaseValueChecker<string> Checker;
            public readonly Func<string> ValueSelector;
            public readonly string ErrorMessage;

            public VerifiedContext(BaseValueChecker<string> checker, Func<string> valueSelector, string errorMessage)
            {
                Checker = checker;
                ValueSelector = valueSelector;
                ErrorMessage = errorMessage;
            }
        }
    }
}
