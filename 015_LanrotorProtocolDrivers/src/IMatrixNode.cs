/*
 * An entity below a node that carries a Matrix.
 */
namespace Lanrotor.Protocol.Drivers
{
    public interface IMatrixNode : IEntity
    {
        #region Properties

        INode Parent { get; }

        Matrix Matrix { get; }
        #endregion
    }
}
