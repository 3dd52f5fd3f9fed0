/*
 * Decodes one matrix element. The constructor creates a Matrix attached to the given parent and
 * pushes this processor, and LeaveContainer pops it. A Contents set goes to MatrixContentProcessor
 * and a Children element collection to a nested ElementCollectionProcessor with this Matrix as
 * parent. Sources, targets and connections are sequences, each handed to a sequence processor that
 * builds one item processor per entry and stores the resulting array through a callback.
 */
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
	internal sealed class MatrixProcessor : IDecodedElementProcessor<Context>
	{
		public MatrixProcessor(Context context, ElementWithChildren parent)
		{
			// The Matrix exists before any of its content is decoded, so the callbacks and child
			// processors below can refer to it.
			Element = new Matrix(parent, false);
			context.Push(this);
		}

        public Matrix Element { get; }

	    void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
		{
			if (tag == Tags.Matrix.Children && type == Tags.Type.ElementCollection)
			{
				new ElementCollectionProcessor(state, Element);
			}
		}

		void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, UniversalType type, Context state)
		{
			// Contents must be a set; any other sequence is checked against the three signal tags
			// below.
			if (tag == Tags.Matrix.Contents && type == UniversalType.Set)
			{
				new MatrixContentProcessor(state, Element);
			}
			else if (type == UniversalType.Sequence)
			{
				// The local is what the three callbacks capture, so each assigns into this Matrix.
				var matrix = Element;
				if (tag == Tags.Matrix.Sources)
				{
				    // Sources and targets share SignalProcessor, so the generic argument alone
				    // decides which type each item becomes.
				    new SequenceOfApplicationTypeProcessor<Source, SignalProcessor<Source>>(state, Tags.Type.Source, context => new SignalProcessor<Source>(context), result => matrix.Sources = result);
				}
				else if (tag == Tags.Matrix.Targets)
				{
				    new SequenceOfApplicationTypeProcessor<Target, SignalProcessor<Target>>(state, Tags.Type.Target, context => new SignalProcessor<Target>(context), result => matrix.Targets = result);
				}
				else if (tag == Tags.Matrix.Connections)
				{
				    new SequenceOfApplicationTypeProcessor<Connection, ConnectionProcessor>(state, Tags.Type.Connection, context => new ConnectionProcessor(context), result => matrix.Connections = result);
				}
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
			if (tag == Tags.Matrix.Number)
			{
				// Narrowed from long to int; unless overflow checking is on, a number beyond int
				// range wraps.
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
