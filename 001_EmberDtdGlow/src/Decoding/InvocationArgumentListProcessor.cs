/*
 * Collects the argument values of an invocation. Every string, octet, real, integer and boolean
 * leaf becomes a Value, whatever its tag, in the order received. Object identifier leaves and
 * nested containers are dropped. When the argument sequence closes, the list is stored on the
 * Invocation and the processor pops itself.
 */
using System.Collections.Generic;
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
	internal sealed class InvocationArgumentListProcessor : IDecodedElementProcessor<Context>
	{
		private readonly List<Value> _list;
		private readonly Invocation _element;

		public InvocationArgumentListProcessor(Context context, Invocation element)
		{
			_element = element;
			// Starts empty, so a sequence with no leaves yields an empty Arguments array rather
			// than leaving the field untouched.
			_list = new List<Value>();
			context.Push(this);
		}

		void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, UniversalType type, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, string value, Context state)
		{
			_list.Add(new Value(value));
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, Octets value, Context state)
		{
			_list.Add(new Value(value));
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, RelativeObjectIdentifier value, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, ObjectIdentifier value, Context state)
		{
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, double value, Context state)
		{
			_list.Add(new Value(value));
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, long value, Context state)
		{
			_list.Add(new Value(value));
		}

		void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, bool value, Context state)
		{
			_list.Add(new Value(value));
		}

		/// <summary>
		/// Example: leaves 5, "on", true give Arguments of three Values in that order, replacing
		/// any earlier array.
		/// </summary>
		void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
		{
			_element.Arguments = _list.ToArray();
			state.Pop();
		}
	}
}
