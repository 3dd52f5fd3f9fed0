/*
 * Fills the contents set of an already created Function. Identifier and description come from
 * string leaves. The argument and result descriptions come from sequences, which are handed to a
 * generic sequence processor that builds a TupleItemDescriptionProcessor for each item. The
 * constructor pushes this processor and LeaveContainer pops it, so its life spans exactly the
 * contents container.
 */
using System;
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
	internal sealed class FunctionContentProcessor : IDecodedElementProcessor<Context>
	{
		private readonly Function _element;

		/// <summary>
		/// element is the Function owned by the calling FunctionProcessor; this class only writes
		/// its fields and never creates one.
		/// </summary>
		public FunctionContentProcessor(Context context, Function element)
		{
			_element = element;
			context.Push(this);
		}

		void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, UniversalType type, Context state)
		{
			// Only sequence containers are considered; a set or any other universal type under the
			// contents is ignored.
			if (type == UniversalType.Sequence)
			{
				// The local copy is what the callbacks below capture, so each one writes to the
				// same Function this processor was built for.
				var function = _element;
				if (tag == Tags.FunctionContents.Arguments)
				{
					// The callback stores the decoded array in Arguments; a second Arguments
					// sequence would overwrite the first.
					new SequenceOfApplicationTypeProcessor<TupleItemDescription, TupleItemDescriptionProcessor>(state, Tags.Type.TupleItemDescription, context => new TupleItemDescriptionProcessor(context), result => function.Arguments = result);
				}
				else if (tag == Tags.FunctionContents.Result)
				{
					new SequenceOfApplicationTypeProcessor<TupleItemDescription, TupleItemDescriptionProcessor>(state, Tags.Type.TupleItemDescription, context => new TupleItemDescriptionProcessor(context), result => function.Result = result);
				}
			}
		}

		/// <summary>
		/// A repeated tag overwrites the earlier value; strings under other tags are dropped.
		/// </summary>
		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, string value, Context state)
		{
			if (tag == Tags.FunctionContents.Identifier)
			{
				_element.Identifier = value;
			}
			else if (tag == Tags.FunctionContents.Description)
			{
				_element.Description = value;
			}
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

		void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
		{
			state.Pop();
		}
	}
}
