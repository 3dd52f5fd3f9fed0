using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Collections;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
  /// <summary>
  /// Fluent builder for one-to-many matrices; the dispatcher and subscription manager must be set
  /// before Create.
  /// </summary>
  public sealed class OneToNMatrixFactory
  {
    #region Properties

    /// <summary>
    /// Sets the matrix label factory.
    /// </summary>
    /// <param name="type">The signal type of label.</param>
    /// <param name="labelFactory">The factory.</param>
    /// <returns>A reference to this object.</returns>
    public OneToNMatrixFactory With(SignalType type, Func<Signal, Label> labelFactory)
    {
      // Any other signal type is silently ignored.
      if (type == SignalType.Source)
      {
        _sourceLabelFactory = labelFactory;
      }
      else if (type == SignalType.Target)
      {
        _targetLabelFactory = labelFactory;
      }
      return this;
    }

    /// <summary>
    /// Sets the command dispatcher.
    /// </summary>
    /// <param name="commandDispatcher">The command dispatcher.</param>
    /// <returns>A reference to this object.</returns>
    public OneToNMatrixFactory With(IMatrixCommandDispatcher commandDispatcher)
    {
      _commandDispatcher = commandDispatcher;
      return this;
    }

    /// <summary>
    /// Sets the subscription manager.
    /// </summary>
    /// <param name="manager">The manager.</param>
    /// <returns>A reference to this object.</returns>
    public OneToNMatrixFactory With(SubscriptionManager manager)
    {
      _manager = manager;
      return this;
    }

    /// <summary>
    /// Sets the dirty flags.
    /// </summary>
    /// <param name="isDirty">The value to signal whether any state is dirty.</param>
    /// <param name="dirtyFlags">The flags the object is dirty in.</param>
    /// <returns>A reference to this object.</returns>
    public OneToNMatrixFactory With(bool isDirty, Property dirtyFlags)
    {
      _isDirty = isDirty;
      _dirtyFlags = dirtyFlags;
      return this;
    }

    /// <summary>
    /// Sets the matrix identifier; without one the matrix is named after its layer.
    /// </summary>
    /// <param name="identifier">The identifier.</param>
    /// <returns>A reference to this object.</returns>
    public OneToNMatrixFactory With(Identifier identifier)
    {
      _properties = new MatrixProperties(identifier, _properties.Layer, _properties.Type, _properties.AddressMode,
        _properties.TargetCount, _properties.SourceCount, _properties.Description);
      return this;
    }

    #endregion

    #region Construction

    /// <summary>
    /// Linear addressing: indices run from 0 up to the counts, each of which must be greater than
    /// 0.
    /// </summary>
    public static OneToNMatrixFactory Create(Layer layer, int sourceCount, int targetCount)
    {
      return new OneToNMatrixFactory(layer, sourceCount, targetCount);
    }

    /// <summary>
    /// Random addressing: only the listed indices exist, and empty lists are allowed.
    /// </summary>
    public static OneToNMatrixFactory Create(Layer layer, IEnumerable<int> sourceIndices, IEnumerable<int> targetIndices)
    {
      return new OneToNMatrixFactory(layer, sourceIndices, targetIndices);
    }

    public static OneToNMatrixFactory Create(
      Layer layer,
      IEnumerable<int> sourceIndices,
      IEnumerable<int> targetIndices,
      string description)
    {
      return new OneToNMatrixFactory(layer, sourceIndices, targetIndices, description);
    }

    public static OneToNMatrixFactory Create(Layer layer, int sourceCount, int targetCount, string description)
    {
      return new OneToNMatrixFactory(layer, sourceCount, targetCount, description);
    }

    #endregion

    #region Create matrix instance

    /// <summary>
    /// Creates a new <see cref="OneToNMatrix" /> instance.
    /// </summary>
    /// <param name="matrixParent">The matrixParent.</param>
    /// <returns>The new instance.</returns>
    public OneToNMatrix Create(INode matrixParent)
    {
      // These checks fail with InvalidOperationException when a required builder step was skipped.
      Contract.IsTrue<InvalidOperationException>(_commandDispatcher != null,
        () => new InvalidOperationException("The IMatrixCommandDispatcher is not set."));
      Contract.IsTrue<InvalidOperationException>(_manager != null, () => new InvalidOperationException("The SubscriptionManager is not set."));

      // Configures the shared proxy factory again on every call, so several matrices from one
      // builder share the latest label factories.
      _factory
        .With(_manager)
        .With((parent, index) => new OneToNMatrix.Source(parent, index, _sourceLabelFactory))
        .With((parent, index) => new OneToNMatrix.Target(parent, index, _targetLabelFactory))
        .With((parent, source, target) => new OneToNMatrix.Connection(parent, source, target));
      // The factory's own dirty settings are never set here; the dirty values go straight to the
      // matrix.
      return new OneToNMatrix(matrixParent, _properties, _commandDispatcher, _factory, _isDirty, _dirtyFlags);
    }

    #endregion

    #region Members

    private MatrixProperties _properties;
    private readonly MatrixProxyFactory<OneToNMatrix.Source, OneToNMatrix.Target, OneToNMatrix.Connection> _factory;

    // Optional
    private bool _isDirty;

    // Optional
    private Property _dirtyFlags;

    // Optional
    private SubscriptionManager _manager;

    // Optional
    private IMatrixCommandDispatcher _commandDispatcher;

    #endregion

    /// <summary>
    /// The counts are target first, then source, unlike the parameter order here.
    /// </summary>
    private OneToNMatrixFactory(
      Layer layer,
      IEnumerable<int> sourceIndices,
      IEnumerable<int> targetIndices,
      string description = null)
    {
      // A sequence that can be enumerated only once would be empty when the proxy factory
      // enumerates it again.
      _properties = new MatrixProperties(layer, MatrixType.OneToN, MatrixAddressMode.NonLinear,
        targetIndices.Count(), sourceIndices.Count(), description);
      _factory = MatrixProxyFactory.Create<OneToNMatrix.Source, OneToNMatrix.Target, OneToNMatrix.Connection>(
        sourceIndices, targetIndices);
    }

    private OneToNMatrixFactory(Layer layer, int sourceCount, int targetCount, string description = null)
    {
      _properties = new MatrixProperties(layer, MatrixType.OneToN,
        MatrixAddressMode.Linear, targetCount, sourceCount,
        description);
      _factory = MatrixProxyFactory.Create<OneToNMatrix.Source, OneToNMatrix.Target, OneToNMatrix.Connection>(sourceCount, targetCount);
    }

    // Provide empty labels by default.
    private Func<Signal, Label> _sourceLabelFactory = _ => null;
    /// <summary>
    /// Returning null means the signal has no label.
    /// </summary>
    private Func<Signal, Label> _targetLabelFactory = _ => null;
  }
}
