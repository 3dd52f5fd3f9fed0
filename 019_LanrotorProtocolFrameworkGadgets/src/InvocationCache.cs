using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Gadgets
{
    /// <summary>
    /// Represents a function invocation cache.
    /// </summary>
    /// <typeparam name="T">The function type.</typeparam>
    public sealed class InvocationCache<T> where T : Function
    {
        private readonly Dictionary<int, Invocation> _invocations = new Dictionary<int, Invocation>();

        /// <summary>
        /// Enqueues an invocation to this cache.
        /// </summary>
        /// <param name="invocationId">Specifies the invocation Id.</param>
        /// <param name="function">Specifies the function to be invoked.</param>
        public void Enqueue(int invocationId, T function)
        {
            // An existing pending invocation is never replaced; reusing an id throws until that id
            // is dequeued or discarded.
            if (_invocations.ContainsKey(invocationId))
            {
                throw new InvalidOperationException("The invocationId " + invocationId + " already exists.");
            }

            _invocations[invocationId] = new Invocation(function);
        }

        /// <summary>
        /// Attempt to dequeue an invocation from this cache.
        /// </summary>
        /// <param name="invocationId">Specifies the invocation Id.</param>
        /// <param name="function">Receives the function.</param>
        /// <returns>
        /// The value indicating whether the invocation identified by <paramref name="invocationId"/> was dequeued.
        /// </returns>
        public bool TryDequeue(int invocationId, out T function)
        {
            var invocation = default(Invocation);
            if (_invocations.TryGetValue(invocationId, out invocation))
            {
                // Removal on success means each invocation can be dequeued only once; a second
                // attempt returns false.
                _invocations.Remove(invocationId);
                function = invocation.Function;
                return true;
            }

            function = default(T);
            return false;
        }

        /// <summary>
        /// Discards invocations that have expired according to the given time span.
        /// </summary>
        /// <param name="span">Specifies the time span to determine the expire invocations sent to the stream.</param>
        /// <returns>The invocation Ids and functions of the discarded invocations.</returns>
        [SuppressMessage("Microsoft.Usage", "CA2223:MembersShouldDifferByMoreThanReturnType", Justification = "")]
        public IEnumerable<Tuple<int, T>> DiscardExpiredInvocations(TimeSpan span)
        {
            // Captured once, so every invocation is judged against the same instant.
            var now = DateTime.UtcNow;

            // ToArray materializes the matches before any removal; removing entries while the
            // dictionary is still being enumerated would throw.
            var expired = _invocations
                .Where(invocation => invocation.Value.Expired(now, span))
                .Select(invocation => Tuple.Create(invocation.Key, invocation.Value.Function))
                .ToArray();

            foreach (var invocation in expired)
            {
                _invocations.Remove(invocation.Item1);
            }

            // Only the invocations removed by this call are returned; an empty array means none
            // had expired.
            return expired;
        }

        /// <summary>
        /// Discards all invocations.
        /// </summary>
        public void Discard()
        {
            // Drops every pending invocation without reporting them, unlike
            // DiscardExpiredInvocations.
            _invocations.Clear();
        }

        /// <summary>
        /// Stamped with the current UTC time at construction, which is when Enqueue runs, so its
        /// age counts from enqueueing.
        /// </summary>
        private struct Invocation
        {
            public Invocation(T function)
            {
                this.Function = function;
                this.TimeOfInvocation = DateTime.UtcNow;
            }

            public DateTime TimeOfInvocation { get; }

            public T Function { get; }

            public bool Expired(DateTime now, TimeSpan span)
            {
                return this.TimeOfInvocation.Expired(now, span);
            }
        }
    }
}
