/*
 * Gathers what is needed to build a MatrixProxy for one matrix: either source and target counts or
 * explicit index lists, three element factories, and a subscription manager. The static Create
 * overloads choose the constructor, and chained With calls fill in the rest. The matrix
 * constructor reads the dirty settings and manager from the factory, then calls Create(matrix).
 * Create checks that every required part is set and chooses between count-based and index-based
 * addressing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
  public static class MatrixProxyFactory
  {
    #region Construction

    /// <summary>
    /// Each count must be at least 1; forceNonLinear is only stored and passed on to the proxy.
    /// </summary>
    public static MatrixProxyFactory<TSource, TTarget, TConnection> Create<TSource, TTarget, TConnection>(int sourceCount, int targetCount, bool forceNonLinear = false)
      where TSource : Source where TTarget : Target where TConnection : Connection
    {
      return new MatrixProxyFactory<TSource, TTarget, TConnection>(sourceCount, targetCount, forceNonLinear);
    }

    /// <summary>
    /// The index sequences are copied at once, so later changes to the caller's collections don't
    /// reach the proxy.
    /// </summary>
    public static MatrixProxyFactory<TSource, TTarget, TConnection> Create<TSource, TTarget, TConnection>(IEnumerable<int> sourceIndices, IEnumerable<int> targetIndices)
      where TSource : Source where TTarget : Target where TConnection : Connection
    {
      return new MatrixProxyFactory<TSource, TTarget, TConnection>(sourceIndices, targetIndices);
    }

    #endregion
  }

  public sealed class MatrixProxyFactory<TSource, TTarget, TConnection>
    where TSource : Source
    where TTarget : Target
    where TConnection : Connection
  {
    #region Inserts

    /// <summary>
    /// Each With replaces any earlier value and returns the same instance, so the calls can be
    /// chained in any order before Create.
    /// </summary>
    public MatrixProxyFactory<TSource, TTarget, TConnection> With(Func<Matrix, int, TSource> sourceFactory)
    {
      _sourceFactory = sourceFactory;
      return this;
    }

    public MatrixProxyFactory<TSource, TTarget, TConnection> With(Func<Matrix, int, TTarget> targetFactory)
    {
      _targetFactory = targetFactory;
      return this;
    }

    public MatrixProxyFactory<TSource, TTarget, TConnection> With(Func<Matrix, int, int, TConnection> connectionFactory)
    {
      _connectionFactory = connectionFactory;
      return this;
    }

    public MatrixProxyFactory<TSource, TTarget, TConnection> With(SubscriptionManager manager)
    {
      _subscriptionManager = manager;
      return this;
    }

    /// <summary>
    /// Optional; without this call IsInitializedDirty is false and DirtyFlags holds the default
    /// Property value.
    /// </summary>
    public MatrixProxyFactory<TSource, TTarget, TConnection> With(bool dirty, Property flags)
    {
      _dirty = dirty;
      _flags = flags;
      return this;
    }

    #endregion

    public MatrixProxy<TSource, TTarget, TConnection> Create(Matrix matrix)
    {
      // The checks run in this order, so a factory missing several parts reports the source
      // factory first.
      Contract.IsTrue<InvalidOperationException>(_sourceFactory != null, () => new InvalidOperationException("The source factory must not be null."));
      Contract.IsTrue<InvalidOperationException>(_targetFactory != null, () => new InvalidOperationException("The target factory must not be null."));
      Contract.IsTrue<InvalidOperationException>(_connectionFactory != null, () => new InvalidOperationException("The connection factory must not be null."));

      Contract.IsTrue<InvalidOperationException>(_subscriptionManager != null, () => new InvalidOperationException("The subscriptionManager must not be null."));
      // Both count-based cases, forced non-linear or not, use the count constructor and pass the
      // flag along. Only a factory built from index lists reaches the last branch.
      if (_forceNonLinear)
      {
        return new MatrixProxy<TSource, TTarget, TConnection>(matrix, _sourceCount, _targetCount, _forceNonLinear,
          _sourceFactory, _targetFactory, _connectionFactory);
      }
      if (IsLinearMatrix)
      {
        return new MatrixProxy<TSource, TTarget, TConnection>(matrix,
          _sourceCount, _targetCount, _forceNonLinear,
          _sourceFactory, _targetFactory, _connectionFactory);
      }
      return new MatrixProxy<TSource, TTarget, TConnection>(matrix,
          _sourceIndices, _targetIndices, _sourceFactory, _targetFactory, _connectionFactory);
    }

    #region Properties

    internal bool IsInitializedDirty => _dirty;

    internal Property DirtyFlags => _flags;

    internal SubscriptionManager SubscriptionManager => _subscriptionManager;

    /// <summary>
    /// Only the count constructor sets both index arrays to null, so this is true exactly for
    /// factories built from counts.
    /// </summary>
    private bool IsLinearMatrix => _sourceIndices == null && _targetIndices == null;

    #endregion

    #region Construction

    /// <summary>
    /// Zero or negative counts are rejected with ArgumentException; for example, Create(0, 4) fails
    /// on the source check.
    /// </summary>
    internal MatrixProxyFactory(int sourceCount, int targetCount, bool forceNonLinear)
    {
      Contract.IsTrue<ArgumentException>(sourceCount > 0, () => new ArgumentException("sourceCount must be greater than 0."));
      Contract.IsTrue<ArgumentException>(targetCount > 0, () => new ArgumentException("targetCount must be greater than 0."));
      _forceNonLinear = forceNonLinear;
      _sourceCount = sourceCount;
      _targetCount = targetCount;
      _sourceIndices = null;
      _targetIndices = null;
    }

    /// <summary>
    /// The counts stay 0 and forceNonLinear stays false; an empty index list is accepted.
    /// </summary>
    internal MatrixProxyFactory(IEnumerable<int> sourceIndices, IEnumerable<int> targetIndices)
    {
      Contract.ArgumentNotNull(sourceIndices, "sourceIndices");
      Contract.ArgumentNotNull(targetIndices, "targetIndices");
      _sourceCount = 0;
      _targetCount = 0;
      _sourceIndices = sourceIndices.ToArray();
      _targetIndices = targetIndices.ToArray();
    }

    #endregion

    #region Members   

    private readonly int[] _sourceIndices;
    private readonly int[] _targetIndices;

    private Func<Matrix, int, TSource> _sourceFactory;
    private Func<Matrix, int, TTarget> _targetFactory;
    private Func<Matrix, int, int, TConnection> _connectionFactory;
    private readonly int _sourceCount;
    private readonly int _targetCount;
    private readonly bool _forceNonLinear;
    private SubscriptionManager _subscriptionManager;

    // Optional
    private bool _dirty;
    private Property _flags;

    #endregion
  }
}
