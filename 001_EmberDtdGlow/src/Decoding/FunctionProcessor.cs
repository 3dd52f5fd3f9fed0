/*
 * Decodes one function element. The constructor creates a Function attached to the given parent
 * and pushes this processor. A Children container with the ElementCollection application type
 * starts a nested collection whose parent is this Function. A Contents set hands the Function to
 * FunctionContentProcessor. LeaveContainer pops this processor.
 */
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
	internal sealed class FunctionProcessor : IDecodedElementProcessor<Context>
	{
		public FunctionProcessor(Context context, ElementWithChildren parent)
		{
			// The Function exists before any content is read, so callers can keep its reference
			// while decoding continues.
			Element = new Function(parent, false);
			context.Push(this);
		}

        public Function Element { get; }

	    void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
		{
			// Both tag and type must match; a children container with another application type is
			// skipped.
			if (tag == Tags.Function.Children && type == Tags.Type.ElementCollection)
			{
				new ElementCollectionProcessor(state, Element);
			}
		}

		void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, UniversalType type, Context state)
		{
			if (tag == Tags.Function.Contents && type == UniversalType.Set)
			{
				new FunctionContentProcessor(state, Element);
			}
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, string value, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, Octets value, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, RelativeObjectIdentifier value, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, ObjectIdentifier value, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, double value, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, long value, Context state)
		{
			if (tag == Tags.Function.Number)
			{
				// The long is narrowed to int; unless the build enables overflow checking, a
				// number outside int range wraps instead of failing.
				Element.Number = (int)value;
			}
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
