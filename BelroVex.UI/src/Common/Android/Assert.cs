using System;

namespace BelroVex.Common.Android
{
    /// <summary>
    /// Checks of the app's own assumptions; a failed one throws at once.
    /// </summary>
    public static class Assert
    {
        public static void NotNull(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
        }

        public static void True(bool condition)
        {
            if (!condition)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
