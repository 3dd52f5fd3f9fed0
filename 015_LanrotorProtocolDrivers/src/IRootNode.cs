/*
 * A root node: INode plus a DirtyStateChanged event.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System;


    public interface IRootNode : INode, IEntity
    {
        #region Events

        event EventHandler<DirtyStateChangedEventArgs> DirtyStateChanged;
        #endregion
    }
}
