/*
 * Turns the manager's bool-and-out TryGetProtocol into one call that returns the protocol, or null
 * when lookup fails.
 */
namespace Lanrotor.Protocol.Extensions
{
    using System;

    public static class ProtocolManagerExtension
    {
        public static IProtocol TryGetProtocol(this IProtocolManager t, Guid handle)
        {
            IProtocol result = null;

            bool hadProtocol = t.TryGetProtocol(handle, out result);

            if (!hadProtocol)
            {
                return null;
            }

            return result;
        }
    }
}
