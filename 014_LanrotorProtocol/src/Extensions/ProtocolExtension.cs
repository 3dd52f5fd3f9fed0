/*
 * Try-pattern and boolean helpers over QueryInterface<T>, where a null result means the requested
 * interface is not supported.
 */
namespace Lanrotor.Protocol.Extensions
{
    using Lanrotor.Common;

    public static class ProtocolExtension
    {
        public static bool QueryInterface<T>(this IProtocol t, out T result)
            where T : class, IProtocol
        {
            result = t.QueryInterface<T>();

            return result != null;
        }

        public static bool IsInterfaceSupported<T>(this IProtocol t)
            where T : class, IProtocol
        {
            return t.QueryInterface<T>() != null;
        }
    }
}
