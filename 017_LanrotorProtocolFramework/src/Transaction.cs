/*
 * Marks an ITransactionTarget as being within a transaction for the life of a disposable scope,
 * then clears that flag and commits on Dispose. A target can be wrapped by only one Transaction at
 * a time. The finalizer path does nothing, so an undisposed transaction never commits.
 */
using System;
using Lanrotor.Common.Validation;

namespace Lanrotor.Protocol.Framework
{
    public sealed class Transaction : IDisposable
    {
        private readonly ITransactionTarget _target;

        private bool _disposed;

        public Transaction(ITransactionTarget target)
        {
            Contract.ArgumentNotNull(target, "target");
            Contract.IsTrue<InvalidOperationException>(!target.IsWithinTransaction, () => new InvalidOperationException("The transaction target is already associated with a transaction."));

            _target = target;
            _target.IsWithinTransaction = true;
        }

        ~Transaction()
        {
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (disposing && !_disposed)
            {
                // Both flags are set before Commit, so a throwing Commit still frees the target
                // and is never retried.
                _disposed = true;
                _target.IsWithinTransaction = false;
                _target.Commit();
            }
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);

            Dispose(true);
        }
    }
}
