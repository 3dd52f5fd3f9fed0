/*
 * Placeholder context for connect requests; the private constructor leaves Default as the only
 * instance.
 */
namespace Lanrotor.Protocol.Drivers
{
    public sealed class ConnectionOperationContext
    {
        private ConnectionOperationContext() { }

        public static readonly ConnectionOperationContext Default = new ConnectionOperationContext();
    }
}
