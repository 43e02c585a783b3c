/*
 * Holds one value tagged as either the left or the right alternative, and lets callers branch on
 * which side is present by passing one handler for each side.
 */
using System;

namespace BelroVex.UI.Common
{
    public class Either<L, R> : IEither<L, R>
    {
        private bool isLeft;
        /// <summary>
        /// Stored as object so that one field serves both sides; isLeft decides which type Case and
        /// CaseAction cast it back to.
        /// </summary>
        private object value;

        public bool IsLeft
        {
            get { return isLeft; }
        }

        /// <summary>
        /// Internal, so code outside the assembly builds instances only through Left and Right,
        /// which keep the flag and the value's type in step.
        /// </summary>
        internal Either(bool isLeft, object value)
        {
            this.isLeft = isLeft;
            this.value = value;
        }

        public static IEither<L, R> Left(L value)
        {
            return new Either<L, R>(true, value);
        }

        public static IEither<L, R> Right(R value)
        {
            return new Either<L, R>(false, value);
        }

        /// <summary>
        /// Only the handler for the stored side runs, and its result is returned; the other handler
        /// is never invoked.
        /// </summary>
        public T Case<T>(Func<L, T> leftFun, Func<R, T> rightFun)
        {
            if (isLeft)
            {
                return leftFun((L)value);
            }
            else
            {
                return rightFun((R)value);
            }
        }

        public void CaseAction(Action<L> leftAction, Action<R> rightAction)
        {
            if (isLeft)
            {
                leftAction((L)value);
            }
            else
            {
                rightAction((R)value);
            }
        }
    }
}
