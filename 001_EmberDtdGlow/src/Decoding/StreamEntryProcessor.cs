/*
 * Fills one stream entry from the leaves inside its container. The identifier comes from an
 * integer leaf tagged CONTEXT 0. The value comes from a leaf tagged CONTEXT 1 of any of five kinds
 * (string, octets, real, integer or boolean), each wrapped in a Value. The constructor pushes the
 * processor so that it receives the entry's events, and LeaveContainer pops it, after which the
 * enclosing processor gets events again.
 */
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
    internal sealed class StreamEntryProcessor : IDecodedElementProcessor<Context>, IElementProvider<StreamEntry>
    {
        public StreamEntryProcessor(Context context)
        {
            Element = new StreamEntry();
            context.Push(this);
        }

        public StreamEntry Element { get; }

        void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, UniversalType type, Context state)
        {
            // do nothing.
        }

        /// <summary>
        /// If more than one value leaf arrives, each one overwrites the last, so the final one is
        /// kept; the octets, real, integer and boolean overloads follow the same rule.
        /// </summary>
        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, string value, Context state)
        {
            if (tag == Tags.StreamEntry.StreamValue)
            {
                Element.Value = new Value(value);
            }
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, Octets value, Context state)
        {
            if (tag == Tags.StreamEntry.StreamValue)
            {
                Element.Value = new Value(value);
            }
        }

        /// <summary>
        /// Object identifier leaves are ignored, as are leaves of any kind under a tag other than
        /// the two stream entry tags.
        /// </summary>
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
            if (tag == Tags.StreamEntry.StreamValue)
            {
                Element.Value = new Value(value);
            }
        }

        /// <summary>
        /// Only the integer overload checks both tags: CONTEXT 0 sets the identifier, and CONTEXT 1
        /// sets an integer value, e.g. 42 under CONTEXT 1 becomes new Value(42L).
        /// </summary>
        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, long value, Context state)
        {
            if (tag == Tags.StreamEntry.StreamIdentifier)
            {
                Element.Identifier = value;
            }
            else if (tag == Tags.StreamEntry.StreamValue)
            {
                Element.Value = new Value(value);
            }
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, bool value, Context state)
        {
            if (tag == Tags.StreamEntry.StreamValue)
            {
                Element.Value = new Value(value);
            }
        }

        void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
        {
            state.Pop();
        }
    }
}
