/*
 * The internal counterpart of IDeviceModelProvider with the same base interfaces; instead of
 * exposing a model, it accepts requests through ApplyAsync.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System;
    using Lanrotor.Common;
    using Lanrotor.Common.Io;
    using Lanrotor.Protocol.Drivers;


    internal interface IDeviceModelRequestDispatcher
        : IProtocol,
          IQueryable<IProtocol>,
          IOperationStateProvider,
          ISettingsProvider,
          IDisposable
    {
        #region Methods

        void ApplyAsync(DeviceModelRequest request);
        #endregion
    }
}
