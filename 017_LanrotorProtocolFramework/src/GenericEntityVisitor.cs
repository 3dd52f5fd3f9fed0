/*
 * Builds an IEntityVisitor out of four delegates, one per entity kind, so callers supply only the
 * handlers they need. Create returns a Factory whose With methods each replace one delegate and
 * return the same factory for chaining. The factory's Create then copies the four current
 * delegates into a new visitor. Kinds left unset fall back to a handler that returns
 * default(TResult).
 */
namespace Lanrotor.Protocol.Framework
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using Common.Validation;
    using Drivers;

    public sealed class GenericEntityVisitor<TState, TResult> : IEntityVisitor<TState, TResult>
    {
        private readonly Func<INode, TState, TResult> _node;
        private readonly Func<IParameter, TState, TResult> _parameter;
        private readonly Func<IFunction, TState, TResult> _function;
        private readonly Func<IMatrixNode, TState, TResult> _matrixNode;

        /// <summary>
        /// Internal, so outside this assembly a visitor is only obtained through the factory.
        /// </summary>
        internal GenericEntityVisitor(Func<INode, TState, TResult> node,
                                      Func<IParameter, TState, TResult> parameter,
                                      Func<IFunction, TState, TResult> function,
                                      Func<IMatrixNode, TState, TResult> matrixNode)
        {
            _node = node;
            _parameter = parameter;
            _function = function;
            _matrixNode = matrixNode;
        }

        public static IGenericEntityVisitorFactory<TState, TResult> Create()
        {
            return new Factory();
        }

        /// <summary>
        /// Explicit implementations: the Visit overloads are reachable only through an
        /// IEntityVisitor reference, and the entity's static type chooses the overload.
        /// </summary>
        TResult IEntityVisitor<TState, TResult>.Visit(INode entity, TState state)
        {
            return _node(entity, state);
        }

        TResult IEntityVisitor<TState, TResult>.Visit(IMatrixNode entity, TState state)
        {
            return _matrixNode(entity, state);
        }

        TResult IEntityVisitor<TState, TResult>.Visit(IParameter entity, TState state)
        {
            return _parameter(entity, state);
        }

        TResult IEntityVisitor<TState, TResult>.Visit(IFunction entity, TState state)
        {
            return _function(entity, state);
        }

        private sealed class Factory : IGenericEntityVisitorFactory<TState, TResult>
        {
            /// <summary>
            /// Each default ignores both arguments; together with the null checks in the With
            /// methods, these keep every slot filled with a delegate.
            /// </summary>
            private Func<INode, TState, TResult> _node = (_1, _2) => default(TResult);
            private Func<IParameter, TState, TResult> _parameter = (_1, _2) => default(TResult);
            private Func<IFunction, TState, TResult> _function = (_1, _2) => default(TResult);
            private Func<IMatrixNode, TState, TResult> _matrixNode = (_1, _2) => default(TResult);

            GenericEntityVisitor<TState, TResult> IGenericEntityVisitorFactory<TState, TResult>.Create()
            {
                // The delegates are captured at this moment, so later With calls on the same
                // factory change only visitors created afterwards.
                return new GenericEntityVisitor<TState, TResult>(_node, _parameter, _function, _matrixNode);
            }

            IGenericEntityVisitorFactory<TState, TResult> IGenericEntityVisitorFactory<TState, TResult>.WithNodeVisitor(Func<INode, TState, TResult> visitor)
            {
                Contract.ArgumentNotNull(visitor, nameof(visitor));
                _node = visitor;
                // Returning this lets calls chain, as DirtyStateDiscard does; a second call for
                // the same kind overwrites the first.
                return this;
            }

            IGenericEntityVisitorFactory<TState, TResult> IGenericEntityVisitorFactory<TState, TResult>.WithParameterVisitor(Func<IParameter, TState, TResult> visitor)
            {
                Contract.ArgumentNotNull(visitor, nameof(visitor));
                _parameter = visitor;
                return this;
            }

            IGenericEntityVisitorFactory<TState, TResult> IGenericEntityVisitorFactory<TState, TResult>.WithFunctionVisitor(Func<IFunction, TState, TResult> visitor)
            {
                Contract.ArgumentNotNull(visitor, nameof(visitor));
                _function = visitor;
                return this;
            }

            IGenericEntityVisitorFactory<TState, TResult> IGenericEntityVisitorFactory<TState, TResult>.WithMatrixNodeVisitor(Func<IMatrixNode, TState, TResult> visitor)
            {
                Contract.ArgumentNotNull(visitor, nameof(visitor));
                _matrixNode = visitor;
                return this;
            }
        }
    }
}
