/*
 * Base class for one transfer, identified by a Guid handle and an Address. The constructor
 * registers the job with its FileTransferManager, and disposal unregisters it. Abort and Complete
 * run the subclass hook and then dispose the job, so either call ends its life and any later call
 * throws. Subclasses report progress through SetTransferState, which raises StateChanged.
 */
using System;
using Lanrotor.Common.Extensions;

namespace Lanrotor.Common.FileSystem
{
    public abstract class TransferJob : ITransferJob, IDisposable
    {
        private readonly Guid _handle;
        private readonly Address _address;
        private readonly FileTransferManager _manager;
        private bool _disposed;
        public abstract System.IO.Stream Stream { get; }

        /// <summary>
        /// All argument checks run before RegisterJob, so invalid arguments never reach the
        /// manager. Registration happens before the derived constructor body runs, so the job
        /// appears in the manager's Jobs before the subclass has finished initializing.
        /// </summary>
        internal TransferJob(FileTransferManager manager, Guid handle, Address address)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(manager, "manager");
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(address, "address");
            Lanrotor.Common.Validation.Contract.IsTrue<ArgumentException>(
                handle != Guid.Empty,
                () => new ArgumentException("Empty Guid is not allowed")
            );

            _handle = handle;
            _address = address;
            _manager = manager;
            _manager.RegisterJob(this);
        }

        public Guid Handle
        {
            get
            {
                return _handle;
            }
        }

        public IFileSystem FileSystem
        {
            get
            {
                return _manager.FileSystem;
            }
        }

        /// <summary>
        /// If OnAbort throws, Dispose is not reached and the job stays registered and usable.
        /// </summary>
        public void Abort()
        {
            AssertNotDisposed();
            OnAbort();
            Dispose();
        }

        /// <summary>
        /// Same sequence as Abort. Calling Complete after Abort, or the reverse, fails the disposed
        /// check.
        /// </summary>
        public void Complete()
        {
            AssertNotDisposed();
            OnComplete();
            Dispose();
        }

        public Address Address
        {
            get
            {
                return _address;
            }
        }

        public TransferState State
        {
            get;
            private set;
        }

        public event EventHandler<TransferJobStateChangedEventArgs> StateChanged;

        /// <summary>
        /// State is assigned before the event is raised, so handlers that read State see the new
        /// value.
        /// </summary>
        protected void SetTransferState(TransferState state)
        {
            State = state;
            StateChanged.Raise(this, new TransferJobStateChangedEventArgs(this, state));
        }

        protected void AssertNotDisposed()
        {
            Lanrotor.Common.Validation.Contract.NotDisposed(_disposed, this);
        }

        protected abstract void OnAbort();

        protected abstract void OnComplete();

        protected abstract void OnDispose();

        /// <summary>
        /// _disposed is set before OnDispose, so a Dispose call made from inside OnDispose returns
        /// at once. Private and only called with true, so OnDispose and unregistration run exactly
        /// once.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                _disposed = true;

                if (disposing)
                {
                    OnDispose();
                    _manager.UnregisterJob(this);
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        Address ITransferJob.Address
        {
            get
            {
                return Address;
            }
        }

        /// <summary>
        /// Forwards to the public event, so subscribers through the interface and through the class
        /// share one delegate.
        /// </summary>
        event EventHandler<TransferJobStateChangedEventArgs> ITransferJob.StateChanged
        {
            add
            {
                StateChanged += value;
            }
            remove
            {
                StateChanged -= value;
            }
        }
    }
}
