/*
 * Fills one tuple item description from the two leaves inside its container: a string under
 * CONTEXT 1 becomes the name and an integer under CONTEXT 0 becomes the parameter type. The
 * processor pushes itself on construction so that it receives those leaves, and pops itself when
 * the container closes. Any other leaf is ignored.
 */
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
    internal sealed class TupleItemDescriptionProcessor : IDecodedElementProcessor<Context>, IElementProvider<TupleItemDescription>
    {
        public TupleItemDescriptionProcessor(Context context)
        {
            Element = new TupleItemDescription();
            context.Push(this);
        }

        public TupleItemDescription Element { get; }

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
            // Each field is set by its own tag, so the order in which name and type arrive does
            // not matter.
            if (tag == Tags.TupleItemDescription.Name)
            {
                Element.Name = value;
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

        /// <summary>
        /// For example, 3 yields ParameterType.String; a number outside the enum, such as 99, is
        /// stored as an undeclared ParameterType value without error.
        /// </summary>
        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, long value, Context state)
        {
            if (tag == Tags.TupleItemDescription.Type)
            {
                // The cast is unchecked, like the other enum fields.
                Element.Type = (ParameterType)value;
            }
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, bool value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
        {
            // Until this pop, the context keeps sending events here, so the closing of the
            // container is what returns control to the enclosing processor.
            state.Pop();
        }
    }
}
