/*
 * A subscribable entity below a node whose value is set through a queued request.
 */
namespace Lanrotor.Protocol.Drivers
{
    using Lanrotor.Common.Types;


    public interface IParameter : IEntity, ISubscribable
    {
        #region Properties

        INode Parent { get; }
        #endregion

        #region Methods

        void RequestSetValue(IMessageQueue queue, Variant value);
        #endregion
    }
}
