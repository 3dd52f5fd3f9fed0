using System.Linq;

namespace EmberPlusView.Extensions
{
    internal static class ArrayExtension
    {
        /// <summary>
        /// Returns a new path: this path followed by the given numbers.
        /// </summary>
        public static int[] Append(this int[] path, params int[] numbers)
        {
            return path.Concat(numbers).ToArray();
        }

        /// <summary>
        /// Tells whether the path begins with all numbers of the given base path.
        /// </summary>
        public static bool StartsWith(this int[] path, int[] basePath)
        {
            return path.Length >= basePath.Length && path.Take(basePath.Length).SequenceEqual(basePath);
        }
    }
}
