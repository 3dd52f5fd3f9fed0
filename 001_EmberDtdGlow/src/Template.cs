/*
 * Represents a Glow template node in the element tree, which holds an Element and a Description
 * and serializes itself in either of two BER forms. The form depends on IsQualified: a qualified
 * template is written with its full Path, otherwise with its Number.
 */
using System;
using Ember.Ber;
using Ember.Dtd.Glow.Extensions;

namespace Ember.Dtd.Glow
{
    public sealed class Template
        : ElementWithChildren
    {
        public Template(int number)
            : base(null, number)
        {
        }

        public Template(ElementWithChildren parent, int number)
            : base(parent, number)
        {
        }

        public Template(int[] path)
            : base(path)
        {
        }

        internal Template(ElementWithChildren parent, bool isQualified)
            : base(parent, isQualified)
        {
        }

        public Element Element { get; set; }
        public string Description { get; set; }

        public override string ToString()
        {
            return string.Format("Template (Number = {0})", Number);
        }

        /// <summary>
        /// Double dispatch: calls the visitor's Template overload and returns its result unchanged.
        /// </summary>
        public override TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        protected override void Encode(Encoder output, Tag outerTag)
        {
            // Both branches write fields in the same order inside a container opened with
            // outerTag. Only the type tag and the first field, Path versus Number, differ.
            if (IsQualified)
            {
                output.WriteEnterContainer(outerTag, Tags.Type.QualifiedTemplate);
                output.Write(Tags.QualifiedTemplate.Path, Path);
                output.Write(Tags.QualifiedTemplate.Element, Element);
                output.Write(Tags.QualifiedTemplate.Description, Description);
                // Closes the container opened above; each enter must be paired with one leave.
                output.WriteLeaveContainer();
            }
            else
            {
                output.WriteEnterContainer(outerTag, Tags.Type.Template);
                output.Write(Tags.Template.Number, Number);
                output.Write(Tags.Template.Element, Element);
                output.Write(Tags.Template.Description, Description);
                output.WriteLeaveContainer();
            }
        }
    }
}
