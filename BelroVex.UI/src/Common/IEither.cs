using System;

namespace BelroVex.UI.Common
{
    /// <summary>
    /// One of two values; see Either for how the flag picks the branch.
    /// </summary>
    public interface IEither<L, R>
    {
        bool IsLeft { get; }

        T Case<T>(Func<L, T> leftFun, Func<R, T> rightFun);

        void CaseAction(Action<L> leftAction, Action<R> rightAction);
    }
}
