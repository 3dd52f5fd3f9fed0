/*
 * Builds a Template whose constructor is given true as its second argument, from decoded BER
 * events. The constructor pushes the processor onto the Context. An element container picks a
 * node, parameter, matrix or function processor by its application type, and that nested processor
 * takes events until its container closes. String and relative object identifier leaves fill the
 * description and the path, and leaving the container pops this processor.
 */
using System;
using Ember.Ber;

namespace Ember.Dtd.Glow.Decoding
{
    internal sealed class QualifiedTemplateProcessor : IDecodedElementProcessor<Context>
    {
        public QualifiedTemplateProcessor(Context context, ElementWithChildren parent)
        {
            // The parent goes straight to the Template constructor, even when it is null, unlike
            // CommandProcessor, which reparents only a non-null parent.
            Element = new Template(parent, true);

            context.Push(this);
        }

        public Template Element { get; }

        void IDecodedElementProcessor<Context>.EnterContainer(Tag tag, ApplicationType type, Context state)
        {
            // Only the element tag opens a nested processor; other application containers are
            // ignored.
            if (tag == Tags.QualifiedTemplate.Element)
            {
                if (type == Tags.Type.Node)
                {
                    // Nested processors get a null parent, so the template's only link to its
                    // contents is this Element.Element assignment.
                    Element.Element = new NodeProcessor(state, null).Element;
                }
                else if (type == Tags.Type.Parameter)
                {
                    Element.Element = new ParameterProcessor(state, null).Element;
                }
                else if (type == Tags.Type.Matrix)
                {
                    // Application types other than Node, Parameter, Matrix and Function are
                    // ignored, and Element.Element stays unset.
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
            if (tag == Tags.QualifiedTemplate.Description)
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
            if (tag == Tags.QualifiedTemplate.Path)
            {
                // Stores the path's components as an int array.
                Element.Path = value.AsArray;
            }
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
            // do nothing.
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
