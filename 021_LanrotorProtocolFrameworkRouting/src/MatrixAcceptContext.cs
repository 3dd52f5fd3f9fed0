/*
 * Context passed to Accept; Default carries nothing, and subclasses may carry more.
 */
namespace Lanrotor.Protocol.Framework.Routing
{
  public class MatrixAcceptContext
  {
    public static readonly MatrixAcceptContext Default = new MatrixAcceptContext();

    protected MatrixAcceptContext() { }
  }
}
