/*
 * Visitor over device model event data, given the originating provider.
 */
namespace Lanrotor.Protocol.Drivers
{
    public interface IDeviceModelEventDataVisitor<TState, TResult>
    {
        TResult Visit(EntityChangedEventData data, IDeviceModelProvider provider, TState state);
    }
}
