/*
 * Builds a StreamDescription from decoded BER events. The constructor pushes the processor onto
 * the Context, integer leaves under the offset and format tags fill those two fields, and every
 * other leaf or container is ignored. Leaving the container pops the processor, which hands events
 * back to the enclosing one.
 */
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
    internal sealed class StreamDescriptionProcessor : IDecodedElementProcessor<Context>
    {
        public StreamDescriptionProcessor(Context context)
        {
            Element = new StreamDescription();

            // Registers with the Context so the following events reach this processor.
            context.Push(this);
        }

        public StreamDescription Element { get; }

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
            // do nothing.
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
            if (tag == Tags.StreamDescription.Offset)
            {
                // The offset keeps the full long, with no narrowing.
                Element.Offset = value;
            }
            else if (tag == Tags.StreamDescription.Format)
            {
                // The cast to the nullable enum accepts any number, including ones that match no
                // defined member.
                Element.Format = (StreamFormat?) value;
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
