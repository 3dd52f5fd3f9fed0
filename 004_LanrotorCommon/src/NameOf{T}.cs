namespace Lanrotor.Common
{
    using System;
    using System.Linq.Expressions;

    /// <summary>
    /// Provides support for expressions.
    /// </summary>
    /// <typeparam name="T">The object type.</typeparam>
    public static class NameOf<T>
    {
        /// <summary>
        /// Lazy defers the reflection lookup to the first read and computes it once per closed type
        /// T.
        /// </summary>
        private static readonly Lazy<string> s_typeName = 
            new Lazy<string>(() => typeof(T).Name);

        /// <summary>
        /// Gets the name of the type.
        /// </summary>
        public static string TypeNameOfT
        {
            get
            {
                return s_typeName.Value;
            }
        }


        /// <summary>
        /// Gets the name of a property.
        /// </summary>
        /// <typeparam name="TMember">The type of the property.</typeparam>
        /// <param name="expression">The property to retrieve the name from.</param>
        /// <returns>The name of the property.</returns>
        public static string Member<TMember>(Expression<Func<T, TMember>> expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(nameof(expression));
            }

            // A plain member access such as x => x.Name gives a MemberExpression body directly.
            MemberExpression body = (expression.Body as MemberExpression);

            if (body == null)
            {
                // Value-type members returned as object are wrapped in a Convert node, so the
                // member access is the operand of that UnaryExpression.
                var operand = (expression.Body as UnaryExpression);

                if (operand != null)
                {
                    body = (operand.Operand as MemberExpression);
                }
            }

            if (body == null)
            {
                // Method calls, constants and other bodies carry no member, so they are rejected
                // here.
                throw new ArgumentException("No MemberExpression found in expression", nameof(expression));
            }

            // Only the final member is returned, so x => x.A.B gives "B".
            return body.Member.Name;
        }

        /// <summary>
        /// Gets the name of a property.
        /// </summary>
        /// <typeparam name="TMember">The type of the property.</typeparam>
        /// <param name="expression">The property to retrieve the name from.</param>
        /// <param name="cached">
        /// If not null, we will return that instance, otherwise we will create
        /// a new string instance and store it in this variable, afterwards.
        /// So this action will be performed once on execution.
        /// </param>
        /// <returns>The name of the property.</returns>
        public static string Member<TMember>(Expression<Func<T, TMember>> expression, ref string cached)
        {
            if (cached == null)
            {
                // Not synchronised; concurrent first calls may each compute the name, but all
                // write the same string.
                cached = Member(expression);
            }

            return cached;
        }
    }
}
