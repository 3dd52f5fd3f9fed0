/*
 * Keeps a registry of live transfer jobs keyed by their Guid handle and creates upload and
 * download jobs over one IFileSystem. TransferJob's constructor calls RegisterJob and its Dispose
 * calls UnregisterJob, so a job is listed from construction until disposal. Disposing the manager
 * disposes every job still listed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.FileSystem.Internal;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.FileSystem
{
    internal sealed class FileTransferManager : IFileTransferManager, IDisposable
    {
        private readonly IFileSystem _fileSystem;
        /// <summary>
        /// A concurrent dictionary, so jobs can register and unregister from different threads
        /// without a separate lock.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ITransferJob> _jobs;
        private bool _disposed;

        public FileTransferManager(IFileSystem fileSystem)
        {
            _fileSystem = fileSystem;
            _jobs = new ConcurrentDictionary<Guid, ITransferJob>();
        }

        public IFileSystem FileSystem
        {
            get
            {
                return _fileSystem;
            }
        }

        /// <summary>
        /// Called from the TransferJob constructor after its argument checks. A second job with a
        /// handle already in use throws FileSystemException with InvalidOperationException as its
        /// type, and that job is not added.
        /// </summary>
        internal void RegisterJob(TransferJob job)
        {
            if (job == null)
            {
                throw new FileSystemException(ExceptionType.InvalidArgument,
                    "RegisterJob failed, the job argument must not be null"
                );
            }

            if (!_jobs.TryAdd(job.Handle, job))
            {
                throw new FileSystemException(ExceptionType.InvalidOperationException,
                    string.Format(
                        "RegisterJob failed, a job with the same handle already exists (Job = {0})",
                        job
                    )
                );
            }
        }

        /// <summary>
        /// Called from TransferJob.Dispose, including after the manager's own Dispose has already
        /// cleared the registry.
        /// </summary>
        internal void UnregisterJob(TransferJob job)
        {
            _jobs.TryRemove(job.Handle);
        }

        /// <summary>
        /// Takes a snapshot before clearing, because each job's Dispose calls UnregisterJob and
        /// would otherwise change the collection being looped over.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed && disposing)
            {
                // ReSharper disable once InconsistentlySynchronizedField
                var jobs = _jobs.Values.ToArray();

                _disposed = true;
                _jobs.Clear();

                foreach (var job in jobs)
                {
                    job.Dispose();
                }
            }
        }

        /// <summary>
        /// ConcurrentDictionary.Values returns a snapshot, so each read reflects the jobs
        /// registered at that moment.
        /// </summary>
        IEnumerable<ITransferJob> IFileTransferManager.Jobs
        {
            get
            {
                return _jobs.Values;
            }
        }

        /// <summary>
        /// Constructing the job registers it, so a duplicate handle makes this call throw. An empty
        /// Guid is rejected here, and a disposed manager refuses to create jobs.
        /// </summary>
        UploadJob IFileTransferManager.CreateUploadJob(Address address, Guid handle)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(address, "address");
            Lanrotor.Common.Validation.Contract.Argument(handle != Guid.Empty, "handle");
            Lanrotor.Common.Validation.Contract.NotDisposed(_disposed, this);

            return new UploadJob(this, handle, address);
        }

        DownloadJob IFileTransferManager.CreateDownloadJob(Address address, Guid handle)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(address, "address");
            Lanrotor.Common.Validation.Contract.Argument(handle != Guid.Empty, "handle");
            Lanrotor.Common.Validation.Contract.NotDisposed(_disposed, this);

            return new DownloadJob(this, handle, address);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
