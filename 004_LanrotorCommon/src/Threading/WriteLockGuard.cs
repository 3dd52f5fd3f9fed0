using System;
using System.Threading;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading {
  /// <summary>
  /// Holds the write lock of a ReaderWriterLockSlim until disposed; the write counterpart of
  /// ReadLockGuard.
  /// </summary>
  public struct WriteLockGuard : IDisposable {
    private readonly ReaderWriterLockSlim _semaphore;
    private bool _disposed;

    public WriteLockGuard(ReaderWriterLockSlim semaphore) {
      Contract.ArgumentNotNull(semaphore, "semaphore");

      _disposed = false;
      _semaphore = semaphore;
      _semaphore.EnterWriteLock();
    }

    private void Dispose(bool disposing) {
      if (!_disposed && disposing) {
        _semaphore.ExitWriteLock();
        _disposed = true;
      }
    }

    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
