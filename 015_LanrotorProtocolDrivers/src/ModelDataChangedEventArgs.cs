/*
 * Event arguments for ModelDataChanged, pairing the change data with the provider it came from.
 * Both values are rejected when null.
 */
namespace Lanrotor.Protocol.Drivers
{
    using Lanrotor.Common.Validation;

    public sealed class ModelDataChangedEventArgs : System.EventArgs
    {
        public ModelDataChangedEventArgs(IDeviceModelProvider provider, DeviceModelEventData eventData)
        {
            Contract.ArgumentNotNull(provider, nameof(provider));
            Contract.ArgumentNotNull(eventData, nameof(eventData));
            this.EventData = eventData;
            this.Provider = provider;
        }

        public IDeviceModelProvider Provider
        {
            get;
        }

        public DeviceModelEventData EventData
        {
            get;
        }

        public TResult AcceptEventData<TState, TResult>(IDeviceModelEventDataVisitor<TState, TResult> visitor, TState state)
        {
            // The stored provider is passed along with the visitor, so visitors can reach the
            // model while handling the data.
            return this.EventData.Accept<TState, TResult>(visitor, this.Provider, state);
        }
    }
}
