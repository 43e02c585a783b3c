/*
 * Base for checkers whose error text is supplied at construction and kept in _message for
 * subclasses.
 */
namespace Calvalin.BelroVex.ValueCheckers
{
    public abstract class PredifinedMessage<T> : BaseValueChecker<T>
    {
        protected readonly string _message;
        
        protected PredifinedMessage(string predifinedMessage)
        {
            _message = predifinedMessage;
        }
    }
}
