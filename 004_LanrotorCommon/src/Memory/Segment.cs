using System;

namespace Lanrotor.Common.Memory
{
    /// <summary>
    /// Copies ranges of arrays.
    /// </summary>
    public static class Segment
    {
        /// <summary>
        /// Copies count elements from source at sourceOffset to target at targetOffset.
        /// </summary>
        public static void Copy<T>(T[] source, int sourceOffset, T[] target, int targetOffset, int count)
        {
            Array.Copy(source, sourceOffset, target, targetOffset, count);
        }

        /// <summary>
        /// Returns a new array holding count elements of source, starting at offset.
        /// </summary>
        public static T[] CopyToNewArray<T>(this T[] source, int offset, int count)
        {
            var result = new T[count];
            Array.Copy(source, offset, result, 0, count);
            return result;
        }
    }
}
