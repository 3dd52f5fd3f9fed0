using System;
using Lanrotor.Common.Collections;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
  /// <summary>
  /// Manages subscriptions for a matrix (event).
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
      // The handler is wrapped with the queue and held weakly, so the subscription does not keep
      // the listener alive.
      MatrixCommitted += listener.With(queue).MakeWeak();
    }

    /// <summary>
    /// Unsubscribes an <see cref="EventHandler{TEventArgs}" /> instance from the matrix.
    /// </summary>
    /// <param name="listener">The <see cref="EventHandler{TEventArgs}" /> instance.</param>
    public void Unsubscribe(EventHandler<MatrixCommittedEventArgs> listener)
    {
      Contract.ArgumentNotNull(listener, "listener");
      // Unsubscribing relies on MakeWeak producing an equal wrapper; this one is made without the
      // queue.
      MatrixCommitted -= listener.MakeWeak();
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

    #endregion
  }
}
