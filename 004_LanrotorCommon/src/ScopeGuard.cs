/*
 * Runs a callback once when disposed, unless Dismiss was called first. The generic Create wraps an
 * IDisposable resource, so disposing the guard disposes that resource. Dispose(true) invokes the
 * callback, swallows any exception and marks the guard disposed. The finalizer path marks the
 * guard disposed without running the callback.
 */
namespace Lanrotor.Common
{
    using System;

    using Lanrotor.Common.Validation;

    public class ScopeGuard : IDisposable
    {
        private readonly Action _disposeCallback;
        
        private bool _dismissed;
        private bool _disposed;

        protected internal ScopeGuard(Action disposeCallback)
        {
            Contract.ArgumentNotNull(disposeCallback, "disposeCallback");
            _disposeCallback = disposeCallback;
        }
        
        ~ScopeGuard()
        {
            Dispose(false);
        }

        public static ScopeGuard Create(Action disposeCallback)
        {
            return new ScopeGuard(disposeCallback);
        }

        public static ScopeGuard<T> Create<T>(T resource) 
            where T : IDisposable
        {
            return new ScopeGuard<T>(resource);
        }

        public void Dismiss()
        {
            Contract.NotDisposed(_disposed, this);
            _dismissed = true;
        }
        
        public override string ToString()
        {
            return string.Format("ScopeGuard (Dismissed = {0}, Disposed = {1})", _dismissed, _disposed);
        }

        private void Dispose(bool disposing)
        {
            // A dismissed guard never runs its callback and is never flagged disposed, so Dismiss
            // stays callable.
            if (_disposed || _dismissed)
            {
                return;
            }

            try
            {
                if (disposing)
                {
                    _disposeCallback();
                }
            }
            catch
            {
                // ignored
            }
            finally
            {
                // Set in finally so that a throwing callback still leaves the guard disposed, and
                // a second Dispose does nothing.
                _disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
