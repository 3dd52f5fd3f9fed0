using System;
using System.Threading;
using Lanrotor.Common.Extensions;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Represents an utility for raising FileSystemChanged events on underlying file system objects.
    /// </summary>
    internal sealed class FileSystemChangedEventDispatcher
    {
        /// <summary>
        /// Holds the file system to raise events on.
        /// </summary>
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// The context in which the invocation list is invoked.
        /// </summary>
        private readonly SynchronizationContext _context;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileSystemChangedEventDispatcher"/> class.
        /// </summary>
        /// <param name="fileSystem">The file system to raise events on</param>
        /// <param name="context">The context to invoke the event within</param> 
        public FileSystemChangedEventDispatcher(IFileSystem fileSystem, SynchronizationContext context)
        {
            _context = context;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Gets the SynchronizationContext in which the FileSystemChanged event is raised.
        /// </summary>
        public SynchronizationContext Context
        {
            get { return _context; }
        }

        /// <summary>
        /// Occurs when file system has been changed.
        /// </summary>
        public event EventHandler<FileSystemChangedEventArgs> FileSystemChanged;

        /// <summary>
        /// Raises the FileSystemChanged event, and dispatches the event using the underlying Context, if any.
        /// </summary>
        public void Raise(FileSystemChangeType type, Address path, bool isFile)
        {
            Raise(type, path, null, isFile);
        }

        /// <summary>
        /// Raises the FileSystemChanged event, and dispatches the event using the underlying Context, if any.
        /// </summary>
        public void Raise(FileSystemChangeType type, Address path, Address pathBeforeRename, bool isFile)
        {
            // Without a context, handlers run synchronously on the calling thread; with one, they
            // run later on that context.
            if (_context == null)
            {
                FileSystemChanged.Raise(_fileSystem, new FileSystemChangedEventArgs(_fileSystem, type, path, pathBeforeRename, isFile));
            }
            else
            {
                // The handler list is read when the posted callback runs, so handlers subscribed
                // or removed before then are affected. The event arguments are also built at that
                // point.
                Post(_context, _ => FileSystemChanged.Raise(_fileSystem, new FileSystemChangedEventArgs(_fileSystem, type, path, pathBeforeRename, isFile)));
            }
        }

        /// <summary>
        /// Dispatches the event using the specified SynchronizationContext
        /// </summary>
        private void Post(SynchronizationContext context, SendOrPostCallback callback)
        {
            // Post is asynchronous; Raise returns before any handler runs, and handler exceptions
            // surface on the context, not to the caller.
            context.Post(callback, null);
        }
    }
}
