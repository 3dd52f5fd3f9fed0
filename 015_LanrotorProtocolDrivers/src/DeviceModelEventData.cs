/*
 * Abstract base for model change events. Each event is either mutable or immutable, can produce an
 * immutable form, and dispatches itself to a visitor together with the model provider.
 */
namespace Lanrotor.Protocol.Drivers
{
    public abstract class DeviceModelEventData
    {
        protected internal DeviceModelEventData()
        {
        }

        public abstract bool IsImmutable
        {
            get;
        }

        public abstract DeviceModelEventData MakeImmutable();

        public abstract TResult Accept<TState, TResult>(IDeviceModelEventDataVisitor<TState, TResult> visitor, IDeviceModelProvider provider, TState state);

        public bool IsMutable => !this.IsImmutable;
    }
}
