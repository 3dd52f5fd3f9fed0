/*
 * Decodes one matrix label from its leaves. The constructor creates the Label and pushes this
 * processor, and LeaveContainer pops it. A string tagged Description sets the description, and a
 * relative object identifier tagged BasePath sets the base path as an array. Every other leaf and
 * any container is ignored. It also implements IElementProvider, which exposes the same Label
 * through Element.
 */
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
	internal sealed class LabelProcessor : IDecodedElementProcessor<Context>, IElementProvider<Label>
	{
        public LabelProcessor(Context context)
		{
            Element = new Label();
            context.Push(this);
		}

	    public Label Element { get; }

	    void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, UniversalType type, Context state)
		{
		}

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, string value, Context state)
		{
			if (tag == Tags.Label.Description)
			{
				Element.Description = value;
			}
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, Octets value, Context state)
		{
		}

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, RelativeObjectIdentifier value, Context state)
		{
			if (tag == Tags.Label.BasePath)
            {
                // The relative object identifier is stored as the array from AsArray, not as the
                // identifier object.
                Element.BasePath = value.AsArray;
			}
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, ObjectIdentifier value, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, double value, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, long value, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, bool value, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
		{
			state.Pop();
		}
	}
}
