/*
 * Decodes an invocation result, one of the possible roots chosen by EntryPoint. The constructor
 * creates the InvocationResult and pushes this processor. An integer leaf tagged InvocationId sets
 * the identifier and a boolean leaf tagged Success sets the success flag. A Result sequence goes
 * to InvocationResultListProcessor, which writes the value array when it closes. LeaveContainer
 * pops this processor.
 */
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
	internal sealed class InvocationResultProcessor : IDecodedElementProcessor<Context>
	{
		public InvocationResultProcessor(Context context)
		{
			Element = new InvocationResult();
			context.Push(this);
		}

        public InvocationResult Element { get; }

	    void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, UniversalType type, Context state)
		{
			// A Result tag on any container other than a sequence is ignored.
			if (type == UniversalType.Sequence && tag == Tags.InvocationResult.Result)
			{
				new InvocationResultListProcessor(state, Element);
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
			if (tag == Tags.InvocationResult.InvocationId)
			{
				// A later InvocationId leaf would overwrite this value.
				Element.Identifier = value;
			}
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, bool value, Context state)
		{
			if (tag == Tags.InvocationResult.Success)
			{
				// If no Success leaf arrives, this processor leaves Success unset.
				Element.Success = value;
			}
		}

		void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
		{
			state.Pop();
		}
	}
}
