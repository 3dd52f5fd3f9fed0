/*
 * Ties a matrix to a typed proxy. The constructor passes the factory's subscription manager and
 * initial dirty state to the base Matrix, then asks the factory to build the proxy for this
 * instance, which then serves as the base class's Proxy. Subclasses implement Accept, which
 * receives a queue, a TResponse and a context.
 */
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
  public abstract class Matrix<TResponse, TContext, TSource, TTarget, TConnection> : Matrix, IMatrixHost
    where TResponse : class
    where TContext : MatrixAcceptContext
    where TSource : Source
    where TTarget : Target
    where TConnection : Connection
  {
    #region Properties

    protected MatrixProxy<TSource, TTarget, TConnection> ProxyWithType => _proxy;

    #endregion

    protected Matrix(INode parent, MatrixProperties properties, MatrixProxyFactory<TSource, TTarget, TConnection> factory)
      : base(parent, properties, factory.SubscriptionManager, factory.IsInitializedDirty, factory.DirtyFlags)
    {
      Contract.ArgumentNotNull(factory, "factory");
      // The proxy is built only after the base constructor has run, and it is given this matrix.
      _proxy = factory.Create(this);
    }

    public abstract void Accept(Protocol.IMessageQueue queue, TResponse response, TContext context);

    #region IMatrix

    /// <summary>
    /// Gets an object that exposes the matrix-specific command operations.
    /// </summary>
    protected sealed override IMatrixProxy Proxy => _proxy;

    /// <summary>
    /// Tell the mechanism to resolve the correct matrix instance.
    /// </summary>
    Matrix IMatrixHost.Matrix => this;

    #endregion

    #region Members

    private readonly MatrixProxy<TSource, TTarget, TConnection> _proxy;

    #endregion
  }
}
