/*
 * Unsubscribes the requesting subscriber from a parameter, either directly or through a matrix
 * tail that MatrixContent resolves. Nothing is appended to the context.
 */
using System.Collections.Generic;
using Ember.Dtd.Glow;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Framework.Binding;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Provider.Commands
{
    internal sealed class Unsubscribe<T> : Command<T>
    {
        public Unsubscribe(Ember.Dtd.Glow.Command glow, CodecStream consumer, IdentifierBinding<T> binding, ObjectIdentifier identifier)
            : base(consumer, binding, identifier)
        {
        }

        protected override void Visit(IParameter entity, CommandContext context)
        {
            entity.RequestUnsubscribe(context.Queue, context.RequestContext.Request.Subscriber, SubscriptionContext.Empty);
        }

        protected override void Visit(IMatrixNode entity, CommandContext context)
        {
            // An unresolved tail gives null, and the conditional call then does nothing.
            var p = MatrixContent.GetAssociatedParameterOrNull(entity, context.Tail);
            ((ISubscribable) p)?.RequestUnsubscribe(context.Queue, context.RequestContext.Request.Subscriber, SubscriptionContext.Empty);
        }
    }
}
