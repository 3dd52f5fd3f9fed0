/*
 * Fills one string–integer pair as the decoder reports its two leaves: a string tagged CONTEXT 0
 * becomes First and an integer tagged CONTEXT 1 becomes Second. The processor pushes itself when
 * built and pops itself when the pair's container closes. Leaves of other kinds or tags are
 * ignored, and a field that never arrives keeps the value the new pair was created with.
 */
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
    internal sealed class StringIntegerPairProcessor : IDecodedElementProcessor<Context>, IElementProvider<StringIntegerPair>
    {
        public StringIntegerPairProcessor(Context context)
        {
            Element = new StringIntegerPair();
            context.Push(this);
        }

        public StringIntegerPair Element { get; }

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
            if (tag == Tags.StringIntegerPair.EntryString)
            {
                // For example, a string leaf "Off" under CONTEXT 0 sets First to "Off"; a second
                // such leaf would replace it.
                Element.First = value;
            }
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
            if (tag == Tags.StringIntegerPair.EntryInteger)
            {
                // Second takes the decoded 64-bit integer as it is, e.g. 7 under CONTEXT 1 sets
                // Second to 7.
                Element.Second = value;
            }
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, bool value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
        {
            // Popping returns the events to the processor below this one on the context, which can
            // still reach the same pair through Element.
            state.Pop();
        }
    }
}
