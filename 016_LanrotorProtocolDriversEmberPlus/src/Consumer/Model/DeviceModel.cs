using Ember.Dtd.Glow;

using Lanrotor.Common;
using Lanrotor.Common.Logging;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;
using Lanrotor.Protocol.Framework.Gadgets;
using Lanrotor.Protocol.Framework.Gadgets.Model;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
{
    /// <summary>
    /// Builds a RootNode that shares the invocation cache handed in by the protocol.
    /// </summary>
    internal sealed class DeviceModel : Lanrotor.Protocol.Framework.Gadgets.Model.DeviceModel<EmBerMessage, EntityAcceptContext, RootNode>
    {
        

        public DeviceModel(IDeviceModelProvider provider, ILogWriter logger, InvocationCache<Function> invocationCache)
            : base(provider, logger, (manager, _) => new RootNode(manager, invocationCache)) {}

        #region IDeviceModel Members

        public override void Accept(EmBerMessage state, EntityAcceptContext context, Lanrotor.Protocol.IMessageQueue queue)
        {
            // Each incoming message enters at the root with notify set to true.
            Root.Accept(state, queue, context, notify: true);
        } // End of Accept Method

        #endregion
    } // End of Class DeviceModel
} // End of Namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
