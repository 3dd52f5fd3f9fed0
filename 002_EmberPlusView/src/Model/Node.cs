/*
 * Keeps a client-side model of a remote node. Update merges each received glow node into the
 * properties and the PropertyHolder, setting only fields present in the message, so later partial
 * messages never erase earlier values. Clone and AssignPropertiesTo hand this node's state to
 * another Node through Initialize, which fills only the values that node still lacks.
 */
using System;
using System.Diagnostics;

using Lanrotor.Common.Aop.ComponentModel;

using EmberPlusView.Extensions;
using EmberPlusView.Model.Extensions;
using EmberPlusView.Remote;

namespace EmberPlusView.Model
{
    /// <summary>
    /// Represents the model of an Ember+ <see cref="Node"/>.
    /// </summary>
    [NotifyPropertyChanged]
    internal sealed class Node : ElementBase
    {
        /// <summary>
        /// Initializes a new instance of <see cref="Node"/> with the supplied <see cref="Endpoint"/>,
        /// parent <see cref="ElementBase"/> and <see cref="Ember.Dtd.Glow.Node"/>.
        /// </summary>
        public Node(Endpoint endpoint, ElementBase parent, Ember.Dtd.Glow.Node node)
            : base(endpoint, parent, node.Number, node.Path)
        {
            // Template state comes from the parent and is set before the first Update.
            IsTemplate = parent.IsTemplate;
            Update(node);
        }

        /// <summary>
        /// Gets the template reference.
        /// </summary>
        [NotifyOff]
        public int[] TemplateReference
        {
            get;
            private set;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _schemaIdentifiers;

        public string SchemaIdentifiers
        {
            get { return _schemaIdentifiers; }
            private set
            {
                // PropertyChanged is raised only when the string actually differs.
                if (!Object.Equals(_schemaIdentifiers, value))
                {
                    _schemaIdentifiers = value;
                    OnPropertyChanged("SchemaIdentifiers");
                }
            }
        }

        /// <summary>
        /// Updates this <see cref="Node"/> with a new <paramref name="node"/>.
        /// </summary>
        public void Update(Ember.Dtd.Glow.Node node)
        {
            // Each field is applied only when present in the message, and the PropertyHolder
            // receives the same value. The template reference is stored dot-joined, so {2,7}
            // becomes "2.7".
            if (node.Identifier != null)
            {
                Identifier = node.Identifier;
                PropertyHolder.AddOrUpdate("Identifier", Identifier);
            }
            if (node.Description != null)
            {
                Description = node.Description;
                PropertyHolder.AddOrUpdate("Description", Description);
            }
            if (node.IsOnline.HasValue)
            {
                // IsOnline stays nullable; a node that never reported it keeps no value rather
                // than false.
                IsOnline = node.IsOnline;
                PropertyHolder.AddOrUpdate("IsOnline", IsOnline.Value);
            }
            if (node.SchemaIdentifiers != null)
            {
                SchemaIdentifiers = node.SchemaIdentifiers;
                PropertyHolder.AddOrUpdate("SchemaIdentifiers", SchemaIdentifiers);
            }
            if (node.TemplateReference != null)
            {
                TemplateReference = node.TemplateReference;
                PropertyHolder.AddOrUpdate("TemplateReference", string.Join(".", TemplateReference));
            }
        }

        /// <summary>
        /// Clones an existing <see cref="ElementBase"/> with new context and parent and returns the result.
        /// </summary>
        public override ElementBase Clone(ElementBase parent)
        {
            // The clone takes the new parent's endpoint and a path built from the parent path and
            // this node's Number, then Initialize copies the data across.
            return Initialize(new Node(parent.Endpoint, parent, Number));
        }

        public override void AssignPropertiesTo(ElementBase element)
        {
            // Elements that are not a Node are ignored without error.
            var otherNode = element as Node;
            if (otherNode != null)
            {
                Initialize(otherNode);
            }
        }

        /// <summary>
        /// Evaluate an <see cref="ElementVisitor"/> against this <see cref="Node"/> with the supplied <paramref name="state"/>.
        /// </summary>
        public override TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Node"/> suitable for cloning.
        /// </summary>
        private Node(Endpoint endpoint, ElementBase newParent, int number)
            : base(endpoint, newParent, number, newParent.Path.Append(number))
        {
        }

        /// <summary>
        /// Initialize a clone of this <see cref="Node"/>.
        /// </summary>
        private Node Initialize(Node node)
        {
            // Each value is copied only when this node has it and the other node does not. Data
            // the other node already holds is therefore never overwritten, and its PropertyHolder
            // is kept in step with each copied value.
            if (Identifier!=null && node.Identifier == null)
            {
                node.Identifier = Identifier;
                node.PropertyHolder.AddOrUpdate("Identifier", Identifier);
            }
            if (Description != null && node.Description == null)
            {
                node.Description = Description;
                node.PropertyHolder.AddOrUpdate("Description", Description);
            }
            if (IsOnline.HasValue && !node.IsOnline.HasValue)
            {
                node.IsOnline = IsOnline;
                node.PropertyHolder.AddOrUpdate("IsOnline", IsOnline.Value);
            }
            if (SchemaIdentifiers != null && node.SchemaIdentifiers == null)
            {
                node.SchemaIdentifiers = SchemaIdentifiers;
                node.PropertyHolder.AddOrUpdate("SchemaIdentifiers", SchemaIdentifiers);
            }
            if (TemplateReference != null && node.TemplateReference == null)
            {
                node.TemplateReference = TemplateReference;
                node.PropertyHolder.AddOrUpdate("TemplateReference", string.Join(".", TemplateReference));
            }
            return node;
        }
    }
}
