/*
 * Pairs a request with the entity lookup to use while it runs. ProtocolWithDeviceModel builds one
 * per dispatched request through Create.
 */
namespace Lanrotor.Protocol.Drivers
{
    public struct DeviceModelRequestContext
    {
        internal DeviceModelRequestContext(DeviceModelRequest request, IEntityLookup lookup)
        {
            this.Request = request;
            this.Lookup = lookup;
        }

        public DeviceModelRequest Request
        {
            get;
        }

        public IEntityLookup Lookup
        {
            get;
        }

        public static DeviceModelRequestContext Create(DeviceModelRequest request, IEntityLookup lookup)
        {
            return new DeviceModelRequestContext(request, lookup);
        }
    }
}
