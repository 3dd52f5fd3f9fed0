using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Collections;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
  /// <summary>
  /// Manages subscriptions for a matrix (event) and counts the subscriptions of the entities
  /// sharing this manager.
  /// </summary>
  public sealed class SubscriptionManager
  {
    /// <summary>
    /// Subscribes an <see cref="EventHandler{TEventArgs}" /> instance to the matrix.
    /// An <see cref="ISubscription" /> instance is returned that provides death detection.
    /// </summary>
    /// <param name="queue">The message queue to use.</param>
    /// <param name="listener">The <see cref="EventHandler{TEventArgs}" /> instance.</param>
    public void Subscribe(IMessageQueue queue, EventHandler<MatrixCommittedEventArgs> listener)
    {
      Contract.ArgumentNotNull(listener, "listener");
      // The handler is wrapped with the queue, and the wrapper is kept so Unsubscribe removes it;
      // MakeWeak returns that closure as it is, so the listener stays held until then.
      _listeners[listener] = listener.With(queue).MakeWeak();
      MatrixCommitted += _listeners[listener];
    }

    /// <summary>
    /// Unsubscribes an <see cref="EventHandler{TEventArgs}" /> instance from the matrix.
    /// </summary>
    /// <param name="listener">The <see cref="EventHandler{TEventArgs}" /> instance.</param>
    public void Unsubscribe(EventHandler<MatrixCommittedEventArgs> listener)
    {
      Contract.ArgumentNotNull(listener, "listener");
      EventHandler<MatrixCommittedEventArgs> handler;
      if (_listeners.Remove(listener, out handler))
      {
        MatrixCommitted -= handler;
      }
    }

    /// <summary>
    /// Records that the subscriber subscribed to the subscribable within the context.
    /// </summary>
    /// <returns>The number of subscriptions the subscribable has now.</returns>
    public int Subscribe(ISubscriber subscriber, ISubscribable subscribable, SubscriptionContext context)
    {
      Contract.ArgumentNotNull(subscriber, "subscriber");
      Contract.ArgumentNotNull(subscribable, "subscribable");

      HashSet<Tuple<ISubscriber, SubscriptionContext>> subscriptions;
      if (!_subscriptions.TryGetValue(subscribable, out subscriptions))
      {
        subscriptions = new HashSet<Tuple<ISubscriber, SubscriptionContext>>();
        _subscriptions.Add(subscribable, subscriptions);
      }
      subscriptions.Add(Tuple.Create(subscriber, context));
      return subscriptions.Count;
    }

    /// <summary>
    /// Removes the subscription of the subscriber to the subscribable within the context.
    /// </summary>
    /// <returns>The number of subscriptions the subscribable has left.</returns>
    public int Unsubscribe(ISubscriber subscriber, ISubscribable subscribable, SubscriptionContext context)
    {
      Contract.ArgumentNotNull(subscriber, "subscriber");
      Contract.ArgumentNotNull(subscribable, "subscribable");

      HashSet<Tuple<ISubscriber, SubscriptionContext>> subscriptions;
      if (!_subscriptions.TryGetValue(subscribable, out subscriptions))
      {
        return 0;
      }
      subscriptions.Remove(Tuple.Create(subscriber, context));
      if (subscriptions.Count == 0)
      {
        _subscriptions.Remove(subscribable);
      }
      return subscriptions.Count;
    }

    /// <summary>
    /// Gets a value indicating whether the subscribable has at least one subscription.
    /// </summary>
    public bool IsSubscribed(ISubscribable subscribable)
    {
      return subscribable != null && _subscriptions.ContainsKey(subscribable);
    }

    /// <summary>
    /// Gets a snapshot of the subscribables the subscriber subscribed to within the context, so the
    /// caller may unsubscribe while iterating.
    /// </summary>
    public IEnumerable<ISubscribable> GetSubscriptions(ISubscriber subscriber, SubscriptionContext context)
    {
      var key = Tuple.Create(subscriber, context);
      return _subscriptions.Where(pair => pair.Value.Contains(key)).Select(pair => pair.Key).ToArray();
    }

    #region Internals

    /// <summary>
    /// Raises the event synchronously; nothing happens when there are no subscribers.
    /// </summary>
    internal void NotifyMatrixCommitted(Matrix matrix)
    {
      Contract.ArgumentNotNull(matrix, "matrix");
      // The null-conditional invoke avoids a race with the last unsubscribe.
      MatrixCommitted?.Invoke(this, new MatrixCommittedEventArgs(matrix));
    }

    #region Events

    /// <summary>
    /// Private, so handlers can be added only through Subscribe and Unsubscribe.
    /// </summary>
    private event EventHandler<MatrixCommittedEventArgs> MatrixCommitted;

    #endregion

    /// <summary>
    /// The subscriber and context pairs of each subscribed entity.
    /// </summary>
    private readonly Dictionary<ISubscribable, HashSet<Tuple<ISubscriber, SubscriptionContext>>> _subscriptions =
      new Dictionary<ISubscribable, HashSet<Tuple<ISubscriber, SubscriptionContext>>>();

    /// <summary>
    /// The wrapper Subscribe added for each listener.
    /// </summary>
    private readonly Dictionary<EventHandler<MatrixCommittedEventArgs>, EventHandler<MatrixCommittedEventArgs>> _listeners =
      new Dictionary<EventHandler<MatrixCommittedEventArgs>, EventHandler<MatrixCommittedEventArgs>>();

    #endregion
  }
}
