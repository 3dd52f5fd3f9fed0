namespace Lanrotor.Common
{
    using System;
    using System.Linq.Expressions;

    /// <summary>
    /// Provides support for expressions.
    /// </summary>
    public static class NameOf
    {
        /// <summary>
        /// Gets the name of a property.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <typeparam name="TMember">The type of the property.</typeparam>
        /// <param name="obj">An instance of the object type T.</param>
        /// <param name="expression">The property to retrieve the name from.</param>
        /// <returns>The name of the property.</returns>
        public static string Member<T, TMember>(T obj, Expression<Func<T, TMember>> expression)
        {
            // The obj argument is never read; it only lets the compiler infer T from an instance.
            return NameOf<T>.Member(expression);
        }

        /// <summary>
        /// Gets the name of a property.
        /// </summary>
        /// <typeparam name="T">The object type.</typeparam>
        /// <typeparam name="TMember">The type of the property.</typeparam>
        /// <param name="obj">An instance of the object type T.</param>
        /// <param name="expression">The property to retrieve the name from.</param>
        /// <param name="cached">
        /// If not null, we will return that instance, otherwise we will create
        /// a new string instance and store it in this variable, afterwards.
        /// So this action will be performed once on execution.
        /// </param>
        /// <returns>The name of the property.</returns>
        public static string Member<T, TMember>(T obj, Expression<Func<T, TMember>> expression, ref string cached)
        {
            // The name is computed only while cached is null, so callers can pass a static field
            // and pay for expression analysis once.
            if (cached == null)
            {
                cached = NameOf<T>.Member(expression);
            }

            return cached;
        }
    }
}
