/*
 * Builds a Template whose constructor is given false as its second argument, from decoded BER
 * events. The constructor pushes the processor onto the Context. An element container chooses a
 * nested node, parameter, matrix or function processor by its application type. A string leaf
 * fills the description and an integer leaf fills the number. Leaving the container pops this
 * processor so the enclosing one receives events again.
 */
using System;
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
    internal sealed class TemplateProcessor : IDecodedElementProcessor<Context>
    {
        public TemplateProcessor(Context context, ElementWithChildren parent)
        {
            // The parent is passed as it is, even when null. QualifiedTemplateProcessor passes
            // true here instead of false.
            Element = new Template(parent, false);

            context.Push(this);
        }

        public Template Element { get; }

        void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
        {
            // When the application type matches none of the four branches, no processor is pushed
            // and Element.Element stays unset.
            if (tag == Tags.Template.Element)
            {
                if (type == Tags.Type.Node)
                {
                    // The nested processor pushes itself and takes all events until its container
                    // closes. It is given a null parent, so only this assignment attaches it.
                    Element.Element = new NodeProcessor(state, null).Element;
                }
                else if (type == Tags.Type.Parameter)
                {
                    Element.Element = new ParameterProcessor(state, null).Element;
                }
                else if (type == Tags.Type.Matrix)
                {
                    Element.Element = new MatrixProcessor(state, null).Element;
                }
                else if (type == Tags.Type.Function)
                {
                    Element.Element = new FunctionProcessor(state, null).Element;
                }
            }
        }

        void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, UniversalType type, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, string value, Context state)
        {
            if (tag == Tags.Template.Description)
            {
                Element.Description = value;
            }
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, Octets value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, RelativeObjectIdentifier value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, ObjectIdentifier value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, double value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, long value, Context state)
        {
            if (tag == Tags.Template.Number)
            {
                // Narrowed from long to int. In the default unchecked context, values outside the
                // int range wrap.
                Element.Number = (int)value;
            }
        }

        void IDecodedElementProcessor<Context>.Leaf(Tag tag, IType type, bool value, Context state)
        {
            // do nothing.
        }

        void IDecodedElementProcessor<Context>.LeaveContainer(Context state)
        {
            // Returns control to the enclosing processor.
            state.Pop();
        }
    }
}
