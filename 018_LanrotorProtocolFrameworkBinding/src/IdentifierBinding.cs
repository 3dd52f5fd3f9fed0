using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Binding
{
    /// <summary>
    /// Represents a pair of a <see cref="Identifier"/> object and a protocol instance with associated private data.
    /// </summary>
    /// <typeparam name="TContext">Type of private data</typeparam>
    public sealed class IdentifierBinding<TContext> : Binding<TContext>
    {
        /// <summary>
        /// RootIdentifier is filled in later on the protocol's dispatcher, so it stays null until
        /// that queued call has run; readers must not rely on it right after construction.
        /// </summary>
        internal IdentifierBinding(Identifier identifier, IProtocol protocol, TContext context) : base(protocol, context)
        {
            Identifier = identifier;

            // Query the root node identifier of the protocol.
            protocol.Dispatcher.InvokeAsync(() =>
            {
                // Throws inside the dispatcher call if the protocol has no IDeviceModelProvider,
                // since the query result is dereferenced without a check.
                RootIdentifier = protocol.QueryInterface<IDeviceModelProvider>().Model.Root.Identifier;
            });
        }

        /// <summary>
        /// Gets the <see cref="Identifier"/> object associated with the protocol.
        /// </summary>
        public Identifier Identifier { get; }

        /// <summary>
        /// Gets the protocol endpoints root <see cref="Identifier"/> object.
        /// </summary>
        public Identifier RootIdentifier { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is visible as single node.
        /// </summary>
        public bool IsVisibleAsSingleNode { get; internal set; }
    }
}
