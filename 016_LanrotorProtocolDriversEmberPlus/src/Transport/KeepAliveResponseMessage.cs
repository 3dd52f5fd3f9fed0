/*
 * Keep-alive response message that a visitor handles through its matching Visit overload.
 */
using Lanrotor.Protocol.Framework;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Transport {
    public sealed class KeepAliveResponseMessage : Message {
        internal KeepAliveResponseMessage(int slot) : base(slot, false) { }

        public override TResult Accept<TState, TResult>(IMessageVisitor<TState, TResult> visitor, TState state) {
            // Overload resolution on this static type selects the response-specific Visit.
            return visitor.Visit(this, state);
        }
    }
}
