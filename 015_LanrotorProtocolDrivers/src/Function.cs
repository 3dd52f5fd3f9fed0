/*
 * Base for an invocable entity attached to a parent node. Derived classes describe the arguments
 * and results and send invocation requests. When results come back, they call
 * InsertInvocationResult, which stores each result in a per-function cache and marks the parent
 * dirty. The function counts as dirty while its own flag is set or while the cache holds results,
 * and clearing dirty empties the cache.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System.Collections.Generic;
    using Lanrotor.Common.Threading;
    using Lanrotor.Common.Types;
    using Lanrotor.Common.Validation;
    using Lanrotor.Protocol.Drivers.Extensions;

    public abstract class Function : IFunction
    {
        private readonly Identifier _identifier;
        private readonly string _description;
        private readonly INode _parent;
        /// <summary>
        /// Explicit dirty flag; the reported state also counts results still waiting in the cache.
        /// </summary>
        private bool _dirty;

        public abstract IEnumerable<FunctionItem> Arguments { get; }

        public abstract IEnumerable<FunctionItem> Result { get; }

        protected abstract void RequestInvocation(IMessageQueue queue, int identifier, IEnumerable<Variant> arguments, InvocationContext context);

        private readonly FunctionInvocationResultCache _cache = new FunctionInvocationResultCache();

        protected Function(INode parent, Identifier identifier, bool dirty = false, string description = null)
        {
            // A null parent is rejected.
            Contract.ArgumentNotNull(parent, nameof(parent));
            _dirty = dirty;
            _parent = parent;
            _identifier = identifier;
            _description = description;
        }

        protected INode Parent => _parent;

        protected void InsertInvocationResult(FunctionInvocationResult result)
        {
            // Insert returns the cache size after adding, so size 1 means the cache was empty
            // before this result.
            var size = _cache.Insert(result);
            var root = _parent;
            if (root != null)
            {
                // The parent is marked dirty on the first cached result, or whenever it is not
                // already dirty. For example, with two cached results and an already dirty parent,
                // nothing is set again.
                if (size == 1 || !root.IsDirty)
                {
                    root.IsDirty = true;
                }
            }
        }

        INode IFunction.Parent => _parent;

        IEnumerable<FunctionItem> IFunction.Arguments => this.Arguments;

        IEnumerable<FunctionItem> IFunction.Result => this.Result;

        FunctionInvocationResultCache IFunction.ResultCache => _cache;

        void IFunction.RequestInvocation(IMessageQueue queue, int identifier, IEnumerable<Variant> arguments, InvocationContext context)
        {
            this.RequestInvocation(queue, identifier, arguments, context);
        }

        Identifier IEntity.Identifier => _identifier;

        Property IEntity.DirtyFlags => Property.None;

        bool IEntity.IsDirty
        {
            // A function whose own flag is clear still reports dirty while results wait in the
            // cache.
            get => (_dirty || !_cache.IsEmpty);
            set
            {
                if (!value)
                {
                    // Clearing discards every cached result, so results not read through
                    // ResultCache beforehand are lost.
                    _dirty = false;
                    _cache.Clear();
                }
                else
                {
                    // Setting dirty propagates upward to the parent; clearing does not touch the
                    // parent.
                    _dirty = true;
                    var parent = _parent;
                    if (parent != null)
                    {
                        parent.IsDirty = true;
                    }
                }
            }
        }

        bool IEntity.IsMutable => true;

        void IEntity.Visit(IEntityPropertyVisitor node, Property required)
        {
            // The description is offered only when one was given.
            node.AddPropertyIfRequired(required, Property.Identifier, _identifier.Name);
            if (_description != null)
            {
                node.AddPropertyIfRequired(required, Property.Description, _description);
            }
        }

        TResult IEntity.Accept<TState, TResult>(IEntityVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }
    }
}
