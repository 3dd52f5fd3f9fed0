namespace Lanrotor.Protocol
{
    /// <summary>
    /// Typed form of <see cref="IEncodableMessage"/>, so a queue can return its current message as
    /// that type.
    /// </summary>
    public interface IEncodableMessage<TMessage> : IEncodableMessage
    {
    }
}
