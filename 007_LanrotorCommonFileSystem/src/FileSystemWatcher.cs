/*
 * Wraps the framework file watcher and merges its raw Created, Changed, Deleted and Renamed events
 * per full path before reporting them. Each event goes through AddOrUpdate into a pending
 * dictionary under a shared lock, and a one-shot timer runs Tick about two seconds later. Tick
 * reports an entry only once LastUpdate.Expired(s_interval) holds. For a file that was not
 * deleted, it also waits until the file can be opened for exclusive read, or until ten opens have
 * failed. Reported changes are raised after the lock is released, either on the timer thread or
 * posted to the supplied SynchronizationContext, and the timer is re-armed while entries remain
 * and the instance is not disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Shares its name with System.IO.FileSystemWatcher, which is why the wrapped field spells out
    /// the framework type in full.
    /// </summary>
    public sealed class FileSystemWatcher : IDisposable
    {
        /// <summary>
        /// Serves both as the quiet period an entry must reach and as the timer delay, so each Tick
        /// that leaves entries queued schedules the next one two seconds later.
        /// </summary>
        private static readonly TimeSpan s_interval = TimeSpan.FromSeconds(2);
        /// <summary>
        /// A period of -1 ms disables periodic signalling, so every Change call schedules exactly
        /// one Tick.
        /// </summary>
        private static readonly TimeSpan s_infinite = TimeSpan.FromMilliseconds(-1);

        /// <summary>
        /// Security and last-access changes are not in this set and raise no events.
        /// </summary>
        private static readonly NotifyFilters s_filter = NotifyFilters.FileName
                                                         | NotifyFilters.DirectoryName
                                                         | NotifyFilters.Attributes
                                                         | NotifyFilters.Size
                                                         | NotifyFilters.LastWrite
                                                         | NotifyFilters.CreationTime
            ;

        private readonly System.IO.FileSystemWatcher _watcher;
        private readonly SynchronizationContext _context;
        /// <summary>
        /// Guards _pending, _isTimerPending, _disposed and every Change or Dispose call on _timer.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Keyed by the full path from the watcher event with the default string comparer, so paths
        /// that differ only in case become separate entries.
        /// </summary>
        private readonly Dictionary<string, QueuedChange> _pending = new Dictionary<string, QueuedChange>();
        /// <summary>
        /// Created with no due time, so it stays idle until AddOrUpdate first calls Change.
        /// </summary>
        private readonly Timer _timer;

        /// <summary>
        /// True while a Tick is scheduled, so later events in a burst do not move the due time that
        /// the first event set.
        /// </summary>
        private bool _isTimerPending;
        private bool _disposed;

        public FileSystemWatcher(string path, bool includeSubdirectories, SynchronizationContext context = null)
            : this(path, includeSubdirectories, "*.*", context)
        {
        }

        public FileSystemWatcher(string path, bool includeSubdirectories, string filter,
            SynchronizationContext context = null)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(path, "path");
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(filter, "filter");

            // Exceptions from the framework watcher, such as the one for a directory that does not
            // exist, are rethrown as FileSystemException with ExceptionType.InvalidArgument.
            try
            {
                _context = context;
                _watcher = new System.IO.FileSystemWatcher(path, filter)
                {
                    EnableRaisingEvents = true,
                    IncludeSubdirectories = includeSubdirectories,
                    InternalBufferSize = 16384,
                    NotifyFilter = s_filter
                };
            }
            catch (Exception e)
            {
                throw new FileSystemException(ExceptionType.InvalidArgument, e.Message, e);
            }

            // Created after the watcher, so a failed watcher construction leaves no timer behind.
            _timer = new Timer(Tick);

            _watcher.Changed += Watcher_Changed;
            _watcher.Created += Watcher_Created;
            _watcher.Deleted += Watcher_Deleted;
            _watcher.Renamed += Watcher_Renamed;
        }

        /// <summary>
        /// True when a context was supplied, meaning handlers run through Post instead of on the
        /// timer thread.
        /// </summary>
        public bool IsSynchronized
        {
            get
            {
                return _context != null;
            }
        }

        public string Filter
        {
            get
            {
                return _watcher.Filter;
            }
        }

        /// <summary>
        /// Raised once per merged path from Tick, never directly from the framework watcher's
        /// threads.
        /// </summary>
        public event EventHandler<FileSystemChangedEventArgs> FileSystemChanged;

        /// <summary>
        /// _disposed is set and the timer is disposed inside _sync, and AddOrUpdate and Tick check
        /// _disposed under the same lock before calling Change. Entries still pending are not
        /// flushed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                lock (_sync)
                {
                    _disposed = true;

                    _timer.Dispose();
                }

                _watcher.Changed -= Watcher_Changed;
                _watcher.Created -= Watcher_Created;
                _watcher.Deleted -= Watcher_Deleted;
                _watcher.Renamed -= Watcher_Renamed;
                _watcher.Dispose();
            }
        }


        /// <summary>
        /// Runs on a thread-pool thread when the one-shot timer fires.
        /// </summary>
        private void Tick(object e)
        {
            // Always use UTC for the Tick because we use UTC for creating the DateTime
            var now = DateTime.UtcNow;

            // Collected under the lock but raised after it, so handlers do not hold _sync and
            // block AddOrUpdate on the watcher's threads.
            var completed = new List<KeyValuePair<string, QueuedChange>>();

            lock (_sync)
            {
                _isTimerPending = false;

                foreach (var item in _pending)
                {
                    var change = item.Value;

                    if (change.LastUpdate.Expired(s_interval))
                    {
                        // Deletions and entries that were not files when first queued need no open
                        // check and complete as soon as they are quiet.
                        if ((change.Type & FileSystemChangeType.Deleted) != 0 || !change.IsFile)
                        {
                            completed.Add(item);
                        }
                        else
                        {
                            try
                            {
                                // An open with FileShare.None fails while any other handle is
                                // open, which is used as the sign that the writer has finished.
                                // The stream is closed at once.
                                using (new FileStream(change.Path, FileMode.Open, FileAccess.Read,
                                        FileShare.None)
                                    )
                                {
                                    completed.Add(item);
                                }
                            }
                            catch
                            {
                                // Any failure, such as a locked, missing or inaccessible file,
                                // leaves the entry queued. Example: a file held open indefinitely
                                // fails on roughly every two-second tick, and the tenth failure
                                // reports it anyway.
                                change.AttemptCount++;
                                if (change.AttemptCount > 9)
                                {
                                    completed.Add(item);
                                }
                            }
                        }
                    }
                }

                // Removal happens after the loop because changing a Dictionary while enumerating
                // it throws.
                foreach (var change in completed)
                {
                    _pending.Remove(change.Key);
                }

                if (_pending.Any() && !_disposed)
                {
                    _isTimerPending = true;
                    _timer.Change(s_interval, s_infinite);
                }
            }

            foreach (var change in completed)
            {
                Raise(change.Value);
            }
        }

        /// <summary>
        /// Without a context, handlers run synchronously on the caller's thread. With one, Post
        /// queues them, and the event arguments are built only when the posted callback runs.
        /// </summary>
        private void Raise(QueuedChange change)
        {
            if (_context == null)
            {
                FileSystemChanged.Raise(
                    this,
                    new FileSystemChangedEventArgs(change.Path, change.PathBeforeRename, change.Type, change.IsFile)
                );
            }
            else
            {
                _context.Post(_ => FileSystemChanged.Raise(
                        this,
                        new FileSystemChangedEventArgs(change.Path, change.PathBeforeRename, change.Type,
                            change.IsFile)
                    ),
                    null
                );
            }
        }

        /// <summary>
        /// The first event for a path creates the entry. Later events refresh LastUpdate,
        /// restarting the quiet period, and OR their type into Type, so Created followed by
        /// Modified is reported once as Created|Modified. PathBeforeRename and IsFile keep their
        /// first values.
        /// </summary>
        private void AddOrUpdate(string path, string pathBeforeRename, FileSystemChangeType type)
        {
            QueuedChange change = null;
            var now = DateTime.UtcNow;

            lock (_sync)
            {
                // File.Exists is evaluated only when the entry is created, so a path that is gone
                // by then is treated as a non-file for the rest of its life in the queue.
                if (!_pending.TryGetValue(path, out change))
                {
                    // Add the queued change
                    change = new QueuedChange
                    {
                        LastUpdate = now,
                        Path = path,
                        PathBeforeRename = pathBeforeRename,
                        Type = type,
                        IsFile = File.Exists(path)
                    };

                    _pending[path] = change;
                }
                else
                {
                    // Update the existing change
                    change.LastUpdate = now;
                    change.Type |= type;
                }

                // Arms the timer only when none is scheduled and the instance is not disposed.
                if (!_isTimerPending && !_disposed)
                {
                    _timer.Change(s_interval, s_infinite);
                    _isTimerPending = true;
                }
            }
        }

        /// <summary>
        /// The constructor is internal, so only this assembly creates these arguments.
        /// </summary>
        public sealed class FileSystemChangedEventArgs : EventArgs
        {
            internal FileSystemChangedEventArgs(string path, string pathBeforeRename, FileSystemChangeType type,
                bool isFile)
            {
                Type = type;
                Path = path;
                PathBeforeRename = pathBeforeRename;
                IsFile = isFile;
            }

            public FileSystemChangeType Type
            {
                get;
            }

            public bool IsFile
            {
                get;
            }

            public string Path
            {
                get;
            }

            public string PathBeforeRename
            {
                get;
            }

            /// <summary>
            /// True when any bit of type is set in Type, so passing Created|Modified matches an
            /// event that has either flag.
            /// </summary>
            public bool IsType(FileSystemChangeType type)
            {
                return (Type & type) != 0;
            }
        }

        /// <summary>
        /// Mutated only inside _sync. Once Tick removes an entry from _pending, nothing changes it
        /// again, so Raise can read it outside the lock.
        /// </summary>
        private sealed class QueuedChange
        {
            public string Path
            {
                get;
                set;
            }

            public FileSystemChangeType Type
            {
                get;
                set;
            }

            public string PathBeforeRename
            {
                get;
                set;
            }

            public DateTime LastUpdate
            {
                get;
                set;
            }

            /// <summary>
            /// Counts failed exclusive opens; Tick gives up waiting after the tenth.
            /// </summary>
            public int AttemptCount
            {
                get;
                set;
            }

            public bool IsFile
            {
                get;
                set;
            }
        }

        /// <summary>
        /// A rename is keyed by the new path, and the old path is kept only if this is the first
        /// event queued for that path.
        /// </summary>
        private void Watcher_Renamed(object sender, RenamedEventArgs e)
        {
            AddOrUpdate(e.FullPath, e.OldFullPath, FileSystemChangeType.Renamed);
        }

        private void Watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // Non-rename events pass an empty string, not null, as the previous path.
            AddOrUpdate(e.FullPath, string.Empty, FileSystemChangeType.Deleted);
        }

        private void Watcher_Created(object sender, FileSystemEventArgs e)
        {
            AddOrUpdate(e.FullPath, string.Empty, FileSystemChangeType.Created);
        }

        private void Watcher_Changed(object sender, FileSystemEventArgs e)
        {
            AddOrUpdate(e.FullPath, string.Empty, FileSystemChangeType.Modified);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
