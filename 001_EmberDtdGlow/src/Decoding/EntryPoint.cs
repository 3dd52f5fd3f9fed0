/*
 * Starts decoding at the top of a message and never pushes or pops itself. Only a container whose
 * tag is Tags.Root is acted on. Its application type chooses the stream collection, invocation
 * result or root element collection processor, and that processor's Element is handed to the
 * context as the decoded root. An unknown type or any other tag leaves the root unset.
 */
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
	internal sealed class EntryPoint : IDecodedElementProcessor<Context>
	{
		void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
		{
			if (tag == Tags.Root)
			{
				if (type == Tags.Type.StreamCollection)
				{
					// The root object is registered before any of its content is decoded; the
					// processor, already pushed by its constructor, fills it in afterwards.
					state.SetRoot(new StreamCollectionProcessor(state).Element);
				}
				else if (type == Tags.Type.InvocationResult)
				{
					state.SetRoot(new InvocationResultProcessor(state).Element);
				}
				else if (type == Tags.Type.RootElementCollection)
				{
					// No parent is given, so the root collection's children get a null parent.
					state.SetRoot(new ElementCollectionProcessor(state).Element);
				}
			}
		}

		void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, UniversalType type, Context state)
		{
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
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, bool value, Context state)
		{
		}

		/// <summary>
		/// Pops nothing, because this processor was never pushed.
		/// </summary>
		void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
		{
		}
	}
}
