/*
 * A branch entity with children and a parent link; the null Parent of a root ends the depth and
 * root walks.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System.Collections.Generic;


    public interface INode : IEntity
    {
        #region Properties

        INode Parent { get; }

        IEnumerable<IEntity> Children { get; }
        #endregion

        #region Methods

        void RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context);
        #endregion
    }
}
