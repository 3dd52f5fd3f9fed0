/*
 * Contract for messages that produce their own StreamBuffer encoding.
 */
using Lanrotor.Common.Io;

namespace Lanrotor.Protocol
{
    public interface IEncodableMessage
    {
        StreamBuffer Encode();
    }
}
