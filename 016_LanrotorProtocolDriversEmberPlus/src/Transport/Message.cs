/*
 * Base for decoded Ember+ messages: it keeps the slot and passes the synchronized-response flag
 * with an empty byte sequence to DecodedMessage. Subclasses implement Accept to dispatch to their
 * own visitor overload.
 */
using System.Linq;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Transport
{
    public abstract class Message : DecodedMessage
    {
        public int Slot { get; }

        public abstract TResult Accept<TState, TResult>(IMessageVisitor<TState, TResult> visitor, TState state);

        protected Message(int slot, bool isSynchronizedResponse) : base(isSynchronizedResponse, Enumerable.Empty<byte>())
        {
            Slot = slot;
        }
    }
}
