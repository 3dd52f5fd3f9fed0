/*
 * Builds a Connection from decoded BER events. The constructor pushes the processor onto the
 * Context stack. A relative object identifier leaf under the sources tag becomes the source array,
 * and integer leaves set the target, disposition and operation. No nested containers are handled,
 * and leaving the container pops the processor so the enclosing one receives events again.
 */
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
    internal sealed class ConnectionProcessor : IDecodedElementProcessor<Context>, IElementProvider<Connection>
    {
        public ConnectionProcessor(Context context)
        {
            Element = new Connection();

            // Unlike the command and template processors, this one takes no parent; the caller
            // keeps the connection through Element.
            context.Push(this);
        }

        public Connection Element { get; }

        void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, UniversalType type, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, string value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, Octets value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, RelativeObjectIdentifier value, Context state)
        {
            if (tag == Tags.Connection.Sources)
            {
                // Only the identifier's components are kept, as an int array; on encoding,
                // EncoderExtensions turns such an array back into a RelativeObjectIdentifier.
                Element.Sources = value.AsArray;
            }
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, ObjectIdentifier value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, double value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, long value, Context state)
        {
            if (tag == Tags.Connection.Target)
            {
                // Narrowed from long to int. In an unchecked context, which is C#'s default, a
                // value above int.MaxValue such as 4294967297 wraps to 1.
                Element.Target = (int) value;
            }
            else if (tag == Tags.Connection.Disposition)
            {
                // Enum casts are not range checked, so any decoded number is accepted.
                Element.Disposition = (ConnectionDisposition) value;
            }
            else if (tag == Tags.Connection.Operation)
            {
                Element.Operation = (ConnectionOperation) value;
            }
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, bool value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
        {
            // Hands events back to the enclosing processor.
            state.Pop();
        }
    }
}
