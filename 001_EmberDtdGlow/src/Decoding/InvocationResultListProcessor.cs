/*
 * Gathers the result values of an invocation result. Each string, octet, real, integer and boolean
 * leaf is wrapped in a Value regardless of tag and kept in arrival order. Object identifier leaves
 * and nested containers are dropped. When the sequence closes the array is written to the
 * InvocationResult and this processor pops itself.
 */
using System.Collections.Generic;
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
	internal sealed class InvocationResultListProcessor : IDecodedElementProcessor<Context>
	{
		private readonly InvocationResult _element;
		/// <summary>
		/// Filled only by leaf calls and turned into an array once, in LeaveContainer.
		/// </summary>
		private readonly List<Value> _list;

		public InvocationResultListProcessor(Context context, InvocationResult element)
		{
			_element = element;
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

		void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
		{
			// Example: leaves 1.5 and "ok" give a Result of two Values in that order; a sequence
			// with no leaves gives an empty array, and any earlier Result is replaced.
			_element.Result = _list.ToArray();
			state.Pop();
		}
	}
}
