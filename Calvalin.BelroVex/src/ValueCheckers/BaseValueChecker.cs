/*
 * Base for validators of one value type: subclasses implement GetValueError and build their
 * results through Incorrect, which carries a message, or Correct, which carries none.
 */
namespace Calvalin.BelroVex.ValueCheckers
{
    public abstract class BaseValueChecker<T>
    {
        public abstract ValueCheckResult GetValueError(T value);

        protected static ValueCheckResult Incorrect(string errorMessage)
        {
            return new ValueCheckResult(errorMessage);
        }

        protected static ValueCheckResult Correct()
        {
            return new ValueCheckResult();
        }
    }
}
