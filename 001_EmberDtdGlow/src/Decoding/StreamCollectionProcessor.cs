/*
 * Builds a stream collection while the decoder walks it. The constructor creates the collection
 * and pushes the processor onto the decoding context, so that later events reach it. Each stream
 * entry item starts a StreamEntryProcessor, which takes over the events of that entry, and that
 * processor's element is kept in a list. When the collection's container closes, the list becomes
 * the collection's Entries and the processor pops itself.
 */
using System.Collections.Generic;
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
    internal sealed class StreamCollectionProcessor : IDecodedElementProcessor<Context>
    {
        /// <summary>
        /// Holds the entries in arrival order until LeaveContainer copies them into the collection;
        /// a collection with no items yields an empty array.
        /// </summary>
        private readonly List<StreamEntry> _entries = new List<StreamEntry>();

        public StreamCollectionProcessor(Context context)
        {
            Element = new StreamCollection();
            context.Push(this);
        }

        public StreamCollection Element { get; }

        /// <summary>
        /// An item starts an entry only when it is both a CONTEXT 0 item and an APPLICATION 5
        /// StreamEntry; any other container adds nothing to the list.
        /// </summary>
        void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
        {
            // Each entry processor pushes itself and fills the entry added here.
            if (tag == Tags.CollectionItem && type == Tags.Type.StreamEntry)
            {
                // The entry is listed before any of its fields are decoded; the list holds the
                // same object the entry processor fills later, so its values are present once that
                // processor is done.
                _entries.Add(new StreamEntryProcessor(state).Element);
            }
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
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, bool value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
        {
            // Entries is assigned only here, when the collection's container closes; Pop then
            // returns the events to the processor below this one on the context.
            Element.Entries = _entries.ToArray();
            state.Pop();
        }
    }
}
