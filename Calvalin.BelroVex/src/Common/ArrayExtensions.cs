using System.Linq;

namespace Calvalin.BelroVex.Common
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// True when every element equals the first one (and for an empty array).
        /// </summary>
        public static bool SameElements<T>(this T[] array)
        {
            return array.All(element => Equals(element, array[0]));
        }
    }
}
