using Lanrotor.Protocol.Drivers;
using System;

namespace Lanrotor.Protocol.Framework
{
    /// <summary>
    /// Declares functionality to create instances of <see cref="GenericEntityVisitor{TState, TResult}"/>.
    /// </summary>
    /// <typeparam name="TState">State type.</typeparam>
    /// <typeparam name="TResult">Result type.</typeparam>
    public interface IGenericEntityVisitorFactory<TState, TResult>
    {
        /// <summary>
        /// Creates and returns an instance of <see cref="GenericEntityVisitor{TState, TResult}"/>.
        /// </summary>
        /// <returns>Returns an instance of <see cref="GenericEntityVisitor{TState, TResult}"/>.</returns>
        GenericEntityVisitor<TState, TResult> Create();

        /// <summary>
        /// Builder function to configure the generic node visitor.
        /// </summary>
        /// <param name="visitor">A callback handling the node.</param>
        /// <returns>Returns self.</returns>
        IGenericEntityVisitorFactory<TState, TResult> WithNodeVisitor(Func<INode, TState, TResult> visitor);

        /// <summary>
        /// Builder function to configure the generic parameter visitor.
        /// </summary>
        /// <param name="visitor">A callback handling the parameter.</param>
        /// <returns>Returns self.</returns>
        IGenericEntityVisitorFactory<TState, TResult> WithParameterVisitor(Func<IParameter, TState, TResult> visitor);

        /// <summary>
        /// Builder function to configure the generic function visitor.
        /// </summary>
        /// <param name="visitor">A callback handling the function.</param>
        /// <returns>Returns self.</returns>
        IGenericEntityVisitorFactory<TState, TResult> WithFunctionVisitor(Func<IFunction, TState, TResult> visitor);

        /// <summary>
        /// Builder function to configure the generic matrix node visitor.
        /// </summary>
        /// <param name="visitor">A callback handling the matrix node.</param>
        /// <returns>Returns self.</returns>
        IGenericEntityVisitorFactory<TState, TResult> WithMatrixNodeVisitor(Func<IMatrixNode, TState, TResult> visitor);
    }
}
