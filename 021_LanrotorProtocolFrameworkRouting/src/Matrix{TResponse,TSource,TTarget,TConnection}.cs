/*
 * The same matrix base with the accept context fixed to MatrixAcceptContext, for matrices that
 * need no richer context.
 */
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
  public abstract class Matrix<TResponse, TSource, TTarget, TConnection> :
    Matrix<TResponse, MatrixAcceptContext, TSource, TTarget, TConnection>
    where TResponse : class
    where TSource : Source
    where TTarget : Target
    where TConnection : Connection
  {
    protected Matrix(INode parent, MatrixProperties properties, MatrixProxyFactory<TSource, TTarget, TConnection> factory)
      : base(parent, properties, factory)
    {
    }
  }
}
