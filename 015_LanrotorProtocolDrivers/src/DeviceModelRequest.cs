/*
 * Base for work that must run against a device model on the protocol's dispatcher. A caller builds
 * a request, either by subclassing or through Create with a delegate, and calls ApplyAsync with a
 * protocol. When the protocol exposes IDeviceModelRequestDispatcher, that dispatcher calls one of
 * the internal Apply overloads. Those overloads hand the abstract Apply to the Agent's InvokeAsync
 * along with the queue, logger and request context.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System;
    using System.Runtime.CompilerServices;
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Logging;
    using Lanrotor.Common.Threading;
    using Lanrotor.Common.Validation;
    using Lanrotor.Protocol.Drivers.Impl;

    public abstract class DeviceModelRequest
    {
        protected DeviceModelRequest(
            ISubscriber subscriber,
            SubscriptionContext context = null)
        {
            Contract.ArgumentNotNull(subscriber, nameof(subscriber));
            this.Subscriber = subscriber;
            // A null context becomes SubscriptionContext.Empty, so implementations can read
            // SubscriptionContext without a null check.
            this.SubscriptionContext = context ?? SubscriptionContext.Empty;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DeviceModelRequest Create(
            ISubscriber subscriber,
            SubscriptionContext context,
            Action<IDeviceModel, IMessageQueue, ILogWriter, DeviceModelRequestContext> apply)
        {
            return new GenericDeviceModelRequest(subscriber, context, apply);
        }

        public ISubscriber Subscriber
        {
            get;
        }

        public SubscriptionContext SubscriptionContext
        {
            get;
        }

        protected abstract void Apply(IDeviceModel model, IMessageQueue queue, ILogWriter logger, DeviceModelRequestContext context);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ApplyAsync(IProtocol protocol)
        {
            Contract.ArgumentNotNull(protocol, nameof(protocol));
            // The request reaches the model only through the protocol's
            // IDeviceModelRequestDispatcher, which ProtocolWithDeviceModel implements.
            protocol.QueryInterface<IDeviceModelRequestDispatcher>().Try(dispatcher =>
            {
                dispatcher.ApplyAsync(this);
            });
        }

        internal void Apply(IDeviceModel model, IMessageQueue queue, Agent dispatcher, ILogWriter logger, DeviceModelRequestContext context)
        {
            dispatcher.InvokeAsync(() =>
            {
                this.Apply(model, queue, logger, context);
            });
        }

        /// <summary>
        /// The model factory is called inside the queued action. The model is therefore fetched on
        /// the dispatcher when the action runs, not when the request is queued.
        /// </summary>
        internal void Apply(Func<IDeviceModel> model, IMessageQueue queue, Agent dispatcher, ILogWriter logger, DeviceModelRequestContext context)
        {
            dispatcher.InvokeAsync(() =>
            {
                this.Apply(model(), queue, logger, context);
            });
        }
    }
}
