using System;
using System.Collections.Generic;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Gadgets
{
    /// <summary>
    /// Represents an identifier cache.
    /// </summary>
    /// <typeparam name="T">The identifier type.</typeparam>
    public sealed class IdentifierCache<T>
    {
        private readonly Func<T, string> _factory;
        private readonly Dictionary<string, Identifier> _identifiers = new Dictionary<string, Identifier>();

        /// <summary>
        /// Creates an instance of <see cref="IdentifierCache{T}"/>.
        /// </summary>
        /// <param name="factory">Specifies the identifier factory.</param>
        public IdentifierCache(Func<T, string> factory)
        {
            Contract.ArgumentNotNull(factory, "factory");
            _factory = factory;
        }

        /// <summary>
        /// Gets an identifier from this cache using the given <paramref name="context"/>.
        /// </summary>
        /// <param name="context">Specifies the identifier context.</param>
        /// <param name="isNew">Specifies the value indicating whether the identifier is new.</param>
        /// <returns>The identifier.</returns>
        public Identifier Get(T context, out bool isNew)
        {
            var i = default(Identifier);
            // The factory's string is the key, so contexts that produce the same name share one
            // identifier.
            var name = _factory(context);
            isNew = !_identifiers.TryGetValue(name, out i);

            if (isNew)
            {
                // Nothing is ever removed, so Count + 1 gives each new name a distinct number from
                // 1 in insertion order: the third new name gets 3.
                i = new Identifier(1 + _identifiers.Count, name);
                _identifiers.Add(name, i);
            }

            return i;
        }

        /// <summary>
        /// Gets an identifier from this cache using the given <paramref name="context"/>.
        /// </summary>
        /// <param name="context">Specifies the identifier context.</param>
        /// <returns>The identifier.</returns>
        public Identifier Get(T context)
        {
            bool isNew;
            return this.Get(context, out isNew);
        }
    }
}
