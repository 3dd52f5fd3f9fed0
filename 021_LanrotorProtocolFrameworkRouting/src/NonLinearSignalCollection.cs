/*
 * Holds signals only for a fixed set of indices, creating each one on first access through the
 * factory and caching it. Indices reports the set, and Signals reports only the signals created so
 * far.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
    internal sealed class NonLinearSignalCollection<T> : SignalCollection<T> where T : Signal
    {
        private readonly HashSet<int> _indices;
        private readonly Func<Matrix, int, T> _factory;
        private readonly Dictionary<int, T> _signals = new Dictionary<int, T>();

        public NonLinearSignalCollection(Matrix matrix, IEnumerable<int> indices, Func<Matrix, int, T> factory) : base(matrix)
        {
            // Copying into a HashSet collapses duplicate indices and gives the indexer fast
            // membership checks; for example, indices [2, 2, 9] become {2, 9}, and index 5 then
            // returns null.
            _indices = new HashSet<int>(indices);
            _factory = factory;
        }

        public override IEnumerable<T> Signals => _signals.Values;

        public override IEnumerable<int> Indices => _indices;

        public override T this[int index] => _indices.Contains(index) ? _signals.TryGetValue(index, out var signal) ? signal : _signals[index] = _factory(Matrix, index) : default;
    }
}
