/*
 * Reports whether the provider in a slot is active. It is never a synchronized response, and
 * Accept dispatches to the visitor overload for this type.
 */
namespace Lanrotor.Protocol.Drivers.EmberPlus.Transport
{
    public sealed class ProviderStateMessage : Message
    {
        internal ProviderStateMessage(int slot, bool isActive) : base(slot, false)
        {
            IsActive = isActive;
        }

        public bool IsActive { get; }

        public override TResult Accept<TState, TResult>(IMessageVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }
    }
}
