/*
 * The public face of a device model: it combines the protocol, query, operation-state and settings
 * interfaces, exposes Model, and raises ModelDataChanged.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System;
    using Lanrotor.Common;
    using Lanrotor.Common.Io;
    using Lanrotor.Protocol.Drivers;


    public interface IDeviceModelProvider
        : IProtocol,
          Lanrotor.Common.IQueryable<IProtocol>,
          IOperationStateProvider,
          ISettingsProvider,
          IDisposable
    {
        #region Properties

        IDeviceModel Model { get; }
        #endregion

        #region Events

        event EventHandler<ModelDataChangedEventArgs> ModelDataChanged;
        #endregion
    }
}
