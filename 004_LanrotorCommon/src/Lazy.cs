namespace Lanrotor.Common
{
    using System;

    /// <summary>
    /// Provides support for lazy initialization.
    /// </summary>
    public static class Lazy
    {
        /// <summary>
        /// Initializes a Lazy&lt;T&gt;. class.
        /// </summary>
        /// <param name="valueFactory">The function to use to produce the lazily computed value when needed.</param>
        /// <param name="isThreadSafe">
        /// true to make this instance usable concurrently by multiple threads;
        /// false to make the instance usable by only one thread at a time without
        /// the added expense of using locks.
        /// </param>
        /// <returns>The new lazy instance.</returns>
        /// <exception cref="ArgumentNullException">valueFactory is null.</exception>
        public static Lazy<T> Create<T>(Func<T> valueFactory, bool isThreadSafe = true)
        {
            // With isThreadSafe true the factory runs at most once even under concurrent access; a
            // null factory makes the Lazy constructor throw.
            return new Lazy<T>(valueFactory, isThreadSafe);
        }
    }
}
