/*
 * Turns the viewer's element model into Glow DTD elements by visiting each model element and
 * building its Glow counterpart. CreateGlow starts at a root with no parent, and the root passes
 * that null parent on to its children. Each visit then uses either a constructor that takes a
 * parent and a number or one that takes the element's full path, copies the descriptive fields,
 * and converts values, types and ranges through ValueConverters.Converter. A node hands its new
 * Glow node down as the parent of its children, and a template builds its one child with itself as
 * parent.
 */
using Ember.Dtd.Glow;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EmberPlusView.Model.Serialization
{
    internal sealed class GlowBuilder : IElementVisitor<ElementWithChildren, Ember.Dtd.Glow.Element>
    {
        public static Ember.Dtd.Glow.Element CreateGlow(ElementBase root)
        {
            return root.Accept(new GlowBuilder(), null);
        }

        #region IElementVisitor Members

        /// <summary>
        /// Builds each top-level child with the parent given to this visit, which is null when
        /// called from CreateGlow, so the children take the path-based constructors.
        /// </summary>
        Ember.Dtd.Glow.Element IElementVisitor<ElementWithChildren, Ember.Dtd.Glow.Element>.Visit(Root element, ElementWithChildren parent)
        {
            var items = new List<Ember.Dtd.Glow.Element>();
            foreach (var child in element.Children)
            {
                items.Add(child.Accept(this, parent));
            }

            return Ember.Dtd.Glow.Root.Create(items);
        }

        Ember.Dtd.Glow.Element IElementVisitor<ElementWithChildren, Ember.Dtd.Glow.Element>.Visit(Node element, ElementWithChildren parent)
        {
            // The children are built lazily by the Glow node, which passes itself in as
            // parentNode. Each child is therefore visited with a non-null parent and built from
            // its own number.
            Func<Ember.Dtd.Glow.Node, IEnumerable<Ember.Dtd.Glow.Element>> createSubItems = (parentNode) =>
            {
                var items = new List<ElementWithChildren>();
                foreach (var child in element.Children)
                {
                    child.Accept(this, parentNode);
                }

                return items;
            };

            Ember.Dtd.Glow.Node result = null;
            // There are three cases. With a parent, the node is placed under it by number. With no
            // parent and a one-element path such as [4], it becomes a top-level node numbered 4.
            // With a longer path such as [1,3,2], the qualified-path constructor is used.
            if (parent != null)
            {
                result = new Ember.Dtd.Glow.Node(parent as Ember.Dtd.Glow.Node, element.Number, (parentNode) => createSubItems(parentNode));
            }
            else if (element.Path.Length == 1)
            {
                result = new Ember.Dtd.Glow.Node(null, element.Path[0], (parentNode) => createSubItems(parentNode));
            }
            else
            {
                result = new Ember.Dtd.Glow.Node(element.Path, (parentNode) => createSubItems(parentNode));
            }

            result.Description = element.Description;
            result.Identifier = element.Identifier;
            result.SchemaIdentifiers = element.SchemaIdentifiers;
            result.TemplateReference = element.TemplateReference;

            return result;
        }

        Ember.Dtd.Glow.Element IElementVisitor<ElementWithChildren, Ember.Dtd.Glow.Element>.Visit(Template element, ElementWithChildren parent)
        {
            Ember.Dtd.Glow.Template result = null;
            if (parent != null)
            {
                // The parent is passed without a cast, unlike the other element kinds, which cast
                // it to a Glow node.
                result = new Ember.Dtd.Glow.Template(parent, element.Number);
            }
            else
            {
                result = new Ember.Dtd.Glow.Template(element.Path);
            }

            result.Description = element.Description;

            // First throws on an empty Children collection, so a template must have exactly one
            // meaningful child. Any further children are not converted.
            var child = element.Children.First();
            result.Element = child.Accept(this, result);

            return result;
        }

        Ember.Dtd.Glow.Element IElementVisitor<ElementWithChildren, Ember.Dtd.Glow.Element>.Visit(Parameter element, ElementWithChildren parent)
        {
            Ember.Dtd.Glow.Parameter result = null;
            if (parent != null)
            {
                result = new Ember.Dtd.Glow.Parameter(parent as Ember.Dtd.Glow.Node, element.Number, null);
            }
            else
            {
                result = new Ember.Dtd.Glow.Parameter(element.Path, null);
            }

            // Only two access levels are produced: writeable elements become ReadWrite and all
            // others become Read.
            result.Access = element.IsWriteable ? Ember.Dtd.Glow.Access.ReadWrite : Ember.Dtd.Glow.Access.Read;
            result.Description = element.Description;
            result.Factor = element.Factor;
            result.Format = element.Format;
            result.Identifier = element.Identifier;
            result.SchemaIdentifiers = element.SchemaIdentifiers;
            result.StreamDescriptor = element.StreamDescriptor;
            result.StreamIdentifier = element.StreamIdentifier;
            result.TemplateReference = element.TemplateReference;

            if (element.Enumeration != null)
            {
                // An enumeration entry with a null value is sent as 0.
                result.Enumeration = element.Enumeration.Select(e => new StringIntegerPair(e.Key, e.Value ?? 0)).ToArray();
            }

            // A formula is written only when both directions exist; a lone Rx or Tx formula is
            // dropped.
            if (element.RxFormula != null && element.TxFormula != null)
            {
                result.Formula = new Formula(element.RxFormula, element.TxFormula);
            }

            if (element.Maximum != null)
            {
                result.Maximum = ValueConverters.Converter.Value(element.Maximum);
            }

            if (element.Minimum != null)
            {
                result.Minimum = ValueConverters.Converter.Value(element.Minimum);
            }

            // The Glow type is taken from the value's own type, so a parameter without a value
            // gets no type even if it has a minimum or maximum.
            if (element.Value != null)
            {
                result.Type = ValueConverters.Converter.Type(element.Value.Type);
                result.Value = ValueConverters.Converter.Value(element.Value);
            }

            return result;
        }

        Ember.Dtd.Glow.Element IElementVisitor<ElementWithChildren, Ember.Dtd.Glow.Element>.Visit(Matrix element, ElementWithChildren parent)
        {
            Ember.Dtd.Glow.Matrix result = null;
            if (parent != null)
            {
                result = new Ember.Dtd.Glow.Matrix(parent as Ember.Dtd.Glow.Node, element.Number, null);
            }
            else
            {
                result = new Ember.Dtd.Glow.Matrix(element.Path, null);
            }

            result.AddressingMode = element.AddressingMode;
            result.Description = element.Description;
            result.Identifier = element.Identifier;

            if (element.Labels != null)
            {
                result.Labels = element.Labels.Select(label => new Ember.Dtd.Glow.Label() { BasePath = label.BasePath, Description = label.Description }).ToArray();
            }

            if (element.ParametersBasePath != null)
            {
                // Inline parameters are located by the last number of the base path alone, so
                // [1,2,5] becomes ParametersLocation(5). Otherwise the whole path [1,2,5] is sent.
                if (element.HasInlineParameters)
                    result.ParametersLocation = new ParametersLocation(element.ParametersBasePath.Last());
                else
                    result.ParametersLocation = new ParametersLocation(element.ParametersBasePath);
            }

            if (element.Targets != null)
            {
                // Null entries are skipped, so the array can be shorter than TargetCount; only
                // each target's number is sent.
                result.Targets = element.Targets.Where(target => target != null).Select(target => new Ember.Dtd.Glow.Target(target.Number)).ToArray();
            }

            if (element.Sources != null)
            {
                result.Sources = element.Sources.Where(source => source != null).Select(source => new Ember.Dtd.Glow.Source(source.Number)).ToArray();
            }

            result.SourceCount = element.SourceCount;
            result.TargetCount = element.TargetCount;
            result.SchemaIdentifiers = element.SchemaIdentifiers;
            result.TemplateReference = element.TemplateReference;
            result.Type = element.Type;

            return result;
        }

        Ember.Dtd.Glow.Element IElementVisitor<ElementWithChildren, Ember.Dtd.Glow.Element>.Visit(Function element, ElementWithChildren parent)
        {
            Ember.Dtd.Glow.Function result = null;
            if (parent != null)
            {
                result = new Ember.Dtd.Glow.Function(parent as Ember.Dtd.Glow.Node, element.Number, null);
            }
            else
            {
                result = new Ember.Dtd.Glow.Function(element.Path, null);
            }

            result.Description = element.Description;
            result.Identifier = element.Identifier;

            if (element.Arguments != null)
            {
                // Each argument carries its type's name as its value (see Function).
                result.Arguments = element.Arguments.Select(arg => new TupleItemDescription() { Name = arg.Name, Type = ValueConverters.Converter.Type(ArgumentItem.ParseType(arg)) }).ToArray();
            }

            if (element.Result != null)
            {
                // Result items go through the same name-to-type conversion as the arguments above.
                result.Result = element.Result.Select(arg => new TupleItemDescription() { Name = arg.Name, Type = ValueConverters.Converter.Type(ArgumentItem.ParseType(arg)) }).ToArray();
            }

            return result;
        }

        #endregion
    }
}
