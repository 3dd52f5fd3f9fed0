/*
 * Holds signals for arbitrary indices and creates each one through the factory the first time the
 * indexer asks for it.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Collections;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
  internal sealed class RandomSignalCollection<T> : SignalCollection<T> where T : Signal
  {
    #region Properties

    public override IEnumerable<T> Signals => _signals.Values;

    public override IEnumerable<int> Indices => _indices;

    #endregion

    public override T this[int index]
    {
      get
      {
        T signal;
        // Any index is accepted: reading index 7 once creates its signal and records 7, and later
        // reads return the same instance.
        if (!_signals.TryGetValue(index, out signal))
        {
          _signals[index] = signal = _factory(Matrix, index);
          _indices.Add(index);
        }
        return signal;
      }
    }

    /// <summary>
    /// This only records indices, so Indices may list numbers that have no signal in Signals yet.
    /// </summary>
    public override void AssumeIndices(IEnumerable<int> indices)
    {
      foreach (var index in indices)
      {
        _indices.Add(index);
      }
    }

    public RandomSignalCollection(Matrix matrix, Func<Matrix, int, T> factory) : base(matrix)
    {
      _factory = factory;
    }

    #region Members

    private readonly Func<Matrix, int, T> _factory;
    private readonly HashSet<int> _indices = new HashSet<int>();
    private readonly Dictionary<int, T> _signals = new Dictionary<int, T>();

    #endregion
  }
}
