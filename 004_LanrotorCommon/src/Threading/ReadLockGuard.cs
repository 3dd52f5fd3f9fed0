/*
 * Holds a read lock on a ReaderWriterLockSlim for the lifetime of a using block: the constructor
 * enters the lock and Dispose exits it.
 */
using System;
using System.Threading;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading {
  public struct ReadLockGuard : IDisposable {
    private readonly ReaderWriterLockSlim _semaphore;
    private bool _disposed;

    public ReadLockGuard(ReaderWriterLockSlim semaphore) {
      Contract.ArgumentNotNull(semaphore, "semaphore");

      _disposed = false;
      _semaphore = semaphore;
      _semaphore.EnterReadLock();
    }

    private void Dispose(bool disposing) {
      // The flag makes a second Dispose on the same value a no-op, so the read lock is exited only
      // once.
      if (!_disposed && disposing) {
        _semaphore.ExitReadLock();
        _disposed = true;
      }
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
