/*
 * Decodes an element collection into an ElementCollection by starting one child processor for each
 * element container it meets. Each recognised application type gets its matching processor, which
 * pushes itself onto the context and exposes its Element at once, so the list holds objects that
 * are filled in later as the child's own events arrive. The constructor pushes this processor, and
 * LeaveContainer publishes the gathered children and pops it. That pairing keeps the context's
 * push and pop calls balanced. Universal containers and all leaves are ignored here.
 */
using System.Collections.Generic;
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
	internal sealed class ElementCollectionProcessor : IDecodedElementProcessor<Context>
	{
		/// <summary>
		/// Owner passed to every child processor; null when the collection is the root one, so its
		/// children are then built with a null parent.
		/// </summary>
		private readonly ElementWithChildren _parent;
		/// <summary>
		/// Children in the order their containers were entered; copied into Element only when the
		/// collection's container closes.
		/// </summary>
		private readonly List<Element> _elements;

		public ElementCollectionProcessor(Context context, ElementWithChildren parent = null)
		{
			_parent = parent;
			_elements = new List<Element>();
			// The collection itself is always created with a null parent, whatever _parent is.
			Element = new ElementCollection(null);
			// Must run last, after Element exists, so a later Pop removes exactly this processor.
			context.Push(this);
		}

        public ElementCollection Element { get; }

		/// <summary>
		/// Picks the processor by application type alone, ignoring the tag; an unknown type adds
		/// nothing and pushes nothing.
		/// </summary>
		void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
		{
			if (type == Tags.Type.Command)
			{
				_elements.Add(new CommandProcessor(state, _parent).Element);
			}
			else if (type == Tags.Type.Function)
			{
				_elements.Add(new FunctionProcessor(state, _parent).Element);
			}
			else if (type == Tags.Type.Matrix)
			{
                _elements.Add(new MatrixProcessor(state, _parent).Element);
			}
            else if (type == Tags.Type.Node)
            {
                _elements.Add(new NodeProcessor(state, _parent).Element);
            }
            else if (type == Tags.Type.Parameter)
            {
                _elements.Add(new ParameterProcessor(state, _parent).Element);
            }
            else if (type == Tags.Type.Template)
            {
                _elements.Add(new TemplateProcessor(state, _parent).Element);
            }
            else if (type == Tags.Type.QualifiedFunction)
            {
                _elements.Add(new QualifiedFunctionProcessor(state, _parent).Element);
            }
            else if (type == Tags.Type.QualifiedMatrix)
            {
                _elements.Add(new QualifiedMatrixProcessor(state, _parent).Element);
            }
            else if (type == Tags.Type.QualifiedNode)
            {
                _elements.Add(new QualifiedNodeProcessor(state, _parent).Element);
            }
            else if (type == Tags.Type.QualifiedParameter)
            {
                _elements.Add(new QualifiedParameterProcessor(state, _parent).Element);
            }
            else if (type == Tags.Type.QualifiedTemplate)
            {
                _elements.Add(new QualifiedTemplateProcessor(state, _parent).Element);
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

		void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
		{
			// Until this runs, Element.Elements is not set by this class; an empty container
			// yields an empty array.
			Element.Elements = _elements.ToArray();
			state.Pop();
		}
	}
}
