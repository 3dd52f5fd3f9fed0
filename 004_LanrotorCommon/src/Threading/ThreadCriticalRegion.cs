/*
 * Wraps Thread.BeginCriticalRegion and EndCriticalRegion in an IDisposable for a using block:
 * construction begins the region and the first Dispose ends it, with later calls doing nothing.
 * There is no finalizer, so the region ends only through Dispose.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Lanrotor.Common.Threading
{
    public sealed class ThreadCriticalRegion : IDisposable
    {
        private bool _disposed;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ThreadCriticalRegion()
        {
            Thread.BeginCriticalRegion();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            _disposed = true;
            Thread.EndCriticalRegion();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
