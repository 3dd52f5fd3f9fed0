/*
 * Holds signals for indices 0 to count-1, creating each one through the factory on first access
 * and caching it. Signals lists only the signals created so far, while Indices always covers the
 * full range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing 
{
    internal sealed class LinearSignalCollection<T> : SignalCollection<T> where T : Signal
    {
        private readonly Func<Matrix, int, T> _factory;
        private readonly int _count;
        private readonly Dictionary<int, T> _signals = new Dictionary<int, T>();

        public LinearSignalCollection(Matrix matrix, int count, Func<Matrix, int, T> factory) : base(matrix)
        {
            Contract.ArgumentNotNull(factory, nameof(factory));
            _count = count;
            _factory = factory;
        }

        public override IEnumerable<T> Signals => _signals.Values;

        public override IEnumerable<int> Indices => Enumerable.Range(0, _count);

        /// <summary>
        /// With count 4, index 2 creates and caches a signal, a later request for index 2 returns
        /// that same signal, and index 4 or -1 returns null.
        /// </summary>
        public override T this[int index] => 0 <= index && index < _count ? _signals.TryGetValue(index, out var signal) ? signal : _signals[index] = _factory(Matrix, index) : default;
    }
}
