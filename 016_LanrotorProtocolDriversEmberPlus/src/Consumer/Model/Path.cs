/*
 * Tests whether one Ember+ numeric path starts with another: both public checks return true when
 * the base path is not null, is no longer than the path, and matches it number by number.
 */
using System;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
{
    internal struct Path
    {
        public static Boolean IsMatrixLabelPath(Int32[] basePath, Int32[] path)
        {
            return IsDescendantOf(basePath, path);
        }

        public static Boolean IsMatrixParameterPath(Int32[] basePath, Int32[] path)
        {
            return IsDescendantOf(basePath, path);
        }

        /// <summary>
        /// Example: base {1, 2} matches {1, 2, 5} and {1, 2} itself, but not {1, 3} or {1}.
        /// </summary>
        private static Boolean IsDescendantOf(Int32[] basePath, Int32[] path)
        {
            if (basePath == null || basePath.Length > path.Length)
            {
                return false;
            }

            var l = basePath.Length;
            for (var i = 0; i < l; i++)
            {
                if (basePath[i] != path[i])
                {
                    return false;
                }
            }

            return true;
        }
    }
}
