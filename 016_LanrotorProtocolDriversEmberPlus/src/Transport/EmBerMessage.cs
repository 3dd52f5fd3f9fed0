/*
 * Carries a decoded Glow root element and its slot. It is never a synchronized response, and
 * Accept dispatches to the visitor overload for this type.
 */
using Ember.Dtd.Glow;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Transport
{
    public sealed class EmBerMessage : Message
    {
        internal EmBerMessage(int slot, Element root) : base(slot, false)
        {
            Root = root;
        }

        public Element Root { get; }

        public override TResult Accept<TState, TResult>(IMessageVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }
    }
}
