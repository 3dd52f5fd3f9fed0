/*
 * Decodes an invocation, the request to call a function. The constructor creates the Invocation
 * and pushes this processor. An integer leaf tagged InvocationId sets its identifier. An Arguments
 * sequence is handed to InvocationArgumentListProcessor, which writes the argument array when that
 * sequence closes. Other leaves and containers are ignored.
 */
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
	internal sealed class InvocationProcessor : IDecodedElementProcessor<Context>
	{
		public InvocationProcessor(Context context)
		{
			Element = new Invocation();
			context.Push(this);
		}

        public Invocation Element { get; }

	    void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, UniversalType type, Context state)
		{
			// Both checks are needed: an Arguments tag on a non-sequence container starts nothing,
			// so its leaves would reach this processor and be ignored.
			if (tag == Tags.Invocation.Arguments && type == UniversalType.Sequence)
			{
				new InvocationArgumentListProcessor(state, Element);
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
			if (tag == Tags.Invocation.InvocationId)
			{
				// The long identifier is stored as is, with no narrowing.
				Element.Identifier = value;
			}
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, bool value, Context state)
		{
		}

		/// <summary>
		/// Pops only this processor; the argument list processor has already popped itself when its
		/// sequence closed.
		/// </summary>
		void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
		{
			state.Pop();
		}
	}
}
