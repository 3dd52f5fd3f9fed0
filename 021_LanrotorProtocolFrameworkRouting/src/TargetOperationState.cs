/*
 * Wraps a target so that inserting it into a component sink, through Accept and the visitor's
 * matching overload, records an operation for that target.
 */
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
  internal struct TargetOperationState : IComponent
  {
    /// <summary>
    /// Gets the target state.
    /// </summary>
    public Target Target { get; }

    public TargetOperationState(Target target) : this()
    {
      Contract.ArgumentNotNull(target, "target");
      Target = target;
    }

    #region IComponent

    TResult IComponent.Accept<TState, TResult>(IComponentVisitor<TState, TResult> visitor, TState state)
    {
      return visitor.Visit(this, state);
    }

    #endregion
  }
}
