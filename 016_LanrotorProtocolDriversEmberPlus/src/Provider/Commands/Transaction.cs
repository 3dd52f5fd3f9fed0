/*
 * Forwards a transaction boundary to the bound model by building a node for the client-visible
 * base path with the given transaction property.
 */
using Ember.Dtd.Glow;
using Lanrotor.Protocol.Drivers.EmberPlus.Transform;
using Lanrotor.Protocol.Framework.Binding;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Provider.Commands
{
    internal sealed class Transaction<T> : Command<T>
    {
        private readonly Property _property;
        public Transaction(
            Property property,
            CodecStream consumer,
            IdentifierBinding<T> binding,
            ObjectIdentifier identifier)
            : base(consumer, binding, identifier)
        {
            _property = property;
        }

        /// <summary>
        /// The base command calls this model-level overload only for an empty identifier or for a
        /// single-node binding whose identifier has one element.
        /// </summary>
        protected override void Visit(IDeviceModel model, CommandContext context)
        {
            Transform.Node.Create(context.BasePathWithBinding, model.Root, _property);
        }
    }
}
