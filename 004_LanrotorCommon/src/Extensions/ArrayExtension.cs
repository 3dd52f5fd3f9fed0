namespace Lanrotor.Common.Extensions
{
    public static class ArrayExtension
    {
        /// <summary>
        /// Tells whether length elements of lhs from lhsOffset equal those of rhs from rhsOffset;
        /// a range reaching past either array is not equal.
        /// </summary>
        public static bool IsRangeEqual<T>(this T[] lhs, int lhsOffset, T[] rhs, int rhsOffset, int length)
        {
            if (lhsOffset + length > lhs.Length || rhsOffset + length > rhs.Length)
                return false;

            var comparer = System.Collections.Generic.EqualityComparer<T>.Default;
            for (var i = 0; i < length; ++i)
            {
                if (!comparer.Equals(lhs[lhsOffset + i], rhs[rhsOffset + i]))
                    return false;
            }

            return true;
        }
    }
}
