/*
 * Protocol base that owns a device model and runs requests against it on the protocol's
 * dispatcher. Requests arrive through IDeviceModelRequestDispatcher.ApplyAsync and are queued on
 * the dispatcher with the scheduler, the logger and a per-request context. Readers going through
 * IDeviceModelProvider must already be on the dispatcher thread. Changes are announced through
 * NotifyModelDataChanged.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System;
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Validation;

    /// <summary>
    /// <see cref="IProtocol"/> specialization that provides management over a <see cref="IDeviceModel"/>.
    /// </summary>
    public abstract class ProtocolWithDeviceModel<TDecodedMessage> : ProtocolWithScheduler<TDecodedMessage>, IDeviceModelRequestDispatcher, IDeviceModelProvider
        where TDecodedMessage : DecodedMessage
    {
        protected ProtocolWithDeviceModel(CreateContext context, IMessageSchedulerFactory factory) : base(context, factory)
        {
        }

        protected abstract IDeviceModel Model
        {
            get;
        }

        /// <summary>
        /// This event is raised when the <see cref="IDeviceModel"/> data has changed.
        /// </summary>
        public event System.EventHandler<ModelDataChangedEventArgs> ModelDataChanged;

        /// <summary>
        /// Defaults to the shared EntityLookupCache; override it to supply a different lookup.
        /// </summary>
        protected virtual IEntityLookup EntityLookup => EntityLookupCache.Instance;

        protected void NotifyModelDataChanged(ModelDataChangedEventArgs e)
        {
            this.ModelDataChanged.Raise(this, e);
        }

        void IDeviceModelRequestDispatcher.ApplyAsync(DeviceModelRequest request)
        {
            // This overload takes the model itself, so Model is read here on the calling thread
            // rather than inside the queued action.
            request.Apply(this.Model, this.Scheduler, this.Dispatcher, this.Logger, DeviceModelRequestContext.Create(request, this.EntityLookup));
        }

        IDeviceModel IDeviceModelProvider.Model
        {
            get
            {
                // Throws InvalidOperationException when called from a thread other than the
                // dispatcher's.
                Contract.IsTrue<InvalidOperationException>(!this.Dispatcher.IsInvokeRequired, () => new InvalidOperationException("Model must not be called from a different thread."));
                return this.Model;
            }
        }

        event System.EventHandler<ModelDataChangedEventArgs> IDeviceModelProvider.ModelDataChanged
        {
            add { this.ModelDataChanged += value; }
            remove { this.ModelDataChanged -= value; }
        }
    }
}
