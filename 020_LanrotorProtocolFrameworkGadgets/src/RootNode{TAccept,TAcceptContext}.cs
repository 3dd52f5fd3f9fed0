/*
 * Base for root nodes that take state of type TAccept. Accept validates its arguments, lets the
 * subclass apply the state through AcceptOverride, and then raises the dirty-state notification.
 */
using Lanrotor.Common.Types;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Routing;
using Lanrotor.Protocol.Framework.Gadgets.Model;

namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
	public abstract class RootNode<TAccept, TAcceptContext> : RootNode where TAccept : class where TAcceptContext : EntityAcceptContext
	{
		public void Accept(TAccept state, IMessageQueue queue, TAcceptContext context, bool notify = true)
		{
			Contract.ArgumentNotNull(state, "state");
			Contract.ArgumentNotNull(queue, "queue");
			Contract.ArgumentNotNull(context, "context");

			AcceptOverride(state, queue, context);

			// The notification is raised only when requested and when applying the state left the
			// node dirty; passing false suppresses it.
			if ((notify) && (IsDirty))
			{
				NotifyDirtyStateChanged();
			}
		}

		protected abstract void AcceptOverride(TAccept state, IMessageQueue queue, TAcceptContext context);

		protected RootNode(string identifier, SubscriptionManager subscriptionManager) : base(identifier, subscriptionManager)
		{
		}
	}
}
