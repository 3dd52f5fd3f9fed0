/*
 * Records the sources, targets, connections and target operations inserted into a matrix until
 * they are read or discarded. Insert sends each component through its Accept to a matching Visit
 * overload, which adds it to a set and raises the shared dirty flag. AccessDirtyComponents reads
 * the sets, and Discard empties all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
  internal sealed class ComponentSink : IComponentSink, IComponentVisitor<Unit, Unit>
  {
    /// <summary>
    /// Does nothing while nothing was recorded, since the sets only grow through a Visit that also
    /// raises the flag. The operations set is cleared without touching its targets' dirty state.
    /// </summary>
    public void Discard(bool resetDirtyStates)
    {
      if (_dirty)
      {
        if (resetDirtyStates)
        {
          _sources.ForEach(source => source.IsDirty = false);
          _targets.ForEach(target => target.IsDirty = false);
          _connections.ForEach(connection => connection.IsDirty = false);
        }
        _dirty = false;
        _sources.Clear();
        _targets.Clear();
        _connections.Clear();
        _operations.Clear();
      }
    }

    public T AccessDirtyComponents<T>(Func<IEnumerable<Target>, IEnumerable<Source>, IEnumerable<Connection>, IEnumerable<ConnectionOperation>, T> callback)
    {
      // Every collected target becomes one Absolute operation that carries that target's index and its
      // sources.
      var operations = _operations.Select(state => new ConnectionOperation(state.Index, state.Sources, ConnectionOperationType.Absolute)).ToArray();
      // The arrays are copies, so the callback sees a fixed snapshot whatever is inserted or
      // discarded meanwhile.
      return callback(_targets.ToArray(), _sources.ToArray(), _connections.ToArray(), operations);
    }

    void IComponentSink.Insert(IComponent component)
    {
      component.Accept(this, Unit.Ignore);
    }

    Unit IComponentVisitor<Unit, Unit>.Visit(Source component, Unit state)
    {
      // HashSet.Add returns false for an element it already holds, so a repeated source leaves the
      // flag as it was.
      _dirty |= _sources.Add(component);
      return Unit.Ignore;
    }

    Unit IComponentVisitor<Unit, Unit>.Visit(Target component, Unit state)
    {
      _dirty |= _targets.Add(component);
      return Unit.Ignore;
    }

    Unit IComponentVisitor<Unit, Unit>.Visit(Connection component, Unit state)
    {
      _dirty |= _connections.Add(component);
      return Unit.Ignore;
    }

    Unit IComponentVisitor<Unit, Unit>.Visit(TargetOperationState component, Unit state)
    {
      // Every operation insert marks the sink dirty, even when its target was already in the set.
      var added = true;
      _operations.Add(component.Target);
      _dirty |= added;
      return Unit.Ignore;
    }

    #region Members

    private readonly HashSet<Target> _targets = new HashSet<Target>();
    private readonly HashSet<Source> _sources = new HashSet<Source>();
    private readonly HashSet<Target> _operations = new HashSet<Target>();
    private readonly HashSet<Connection> _connections = new HashSet<Connection>();
    private bool _dirty;

    #endregion
  }
}
