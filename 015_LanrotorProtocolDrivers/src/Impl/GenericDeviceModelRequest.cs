/*
 * Turns a delegate into a device-model request: the base class keeps the subscriber and context,
 * and Apply hands model, queue, logger and request context to the stored delegate as they are.
 */
using System;
using Lanrotor.Common.Logging;

namespace Lanrotor.Protocol.Drivers.Impl
{
    internal sealed class GenericDeviceModelRequest : DeviceModelRequest
    {
        /// <summary>
        /// Holds all of this request's behaviour, as supplied by whoever constructs it.
        /// </summary>
        private readonly Action<IDeviceModel, IMessageQueue, ILogWriter, DeviceModelRequestContext> _apply;

        internal GenericDeviceModelRequest(ISubscriber subscriber, SubscriptionContext context, 
            Action<IDeviceModel, IMessageQueue, ILogWriter, DeviceModelRequestContext> apply) 
            : base(subscriber, context)
        {
            _apply          = apply;
        }

        protected override void Apply(IDeviceModel model, IMessageQueue queue, ILogWriter logger, DeviceModelRequestContext context)
        {
            _apply(model, queue, logger, context);
        }
    }
}
