/*
 * Visitor over four transport message kinds: each Visit overload takes one message plus
 * caller-chosen state and returns the caller's result type.
 */
namespace Lanrotor.Protocol.Drivers.EmberPlus.Transport
{
    public interface IMessageVisitor<TState, TResult>
    {
        TResult Visit(EmBerMessage message, TState state);

        TResult Visit(KeepAliveRequestMessage message, TState state);

        TResult Visit(KeepAliveResponseMessage message, TState state);

        TResult Visit(ProviderStateMessage message, TState state);
    }
}
