using System;
using System.Collections.Generic;

namespace Lanrotor.Common.Extensions
{
    public static class ObjectExtension
    {
        /// <summary>
        /// Calls action with the instance, unless it is null (a Nullable without value counts as
        /// null).
        /// </summary>
        public static void Try<T>(this T instance, Action<T> action)
        {
            if (instance != null)
                action(instance);
        }

        /// <summary>
        /// Returns func of the instance, or @default when the instance is null.
        /// </summary>
        public static R Try<T, R>(this T instance, Func<T, R> func, R @default = default(R))
        {
            return instance != null ? func(instance) : @default;
        }

        /// <summary>
        /// Returns a sequence holding the instance as its only element.
        /// </summary>
        public static IEnumerable<T> ToEnumerable<T>(this T instance)
        {
            yield return instance;
        }
    }
}
