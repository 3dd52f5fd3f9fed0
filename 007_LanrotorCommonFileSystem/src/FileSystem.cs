/*
 * Acts as the root directory of a virtual file system whose only children are mounts, kept in a
 * concurrent table keyed by alias. Mounting takes a snapshot of the registered loaders under the
 * shared lock, picks the loader given in the context or the first one that accepts the address,
 * and records the resulting mount. Unmounting removes that entry and disposes the mount. Directory
 * and file resolution is checked and then handed to EntryResolveUtil with this instance as the
 * root. Change events go through a dispatcher bound to the SynchronizationContext passed to
 * Create, and disposal disposes every mount and empties the table.
 */
namespace Lanrotor.Common.FileSystem
{
    using Lanrotor.Common.FileSystem.Internal;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Validation;
    using Lanrotor.Common.Extensions;

    /// <summary>
    /// Represents a virtual FileSystem.
    /// </summary>
    /// <remarks>
    /// No content will be cached and each access to the FileSystem will have to load the live content.
    /// </remarks>
    public sealed class FileSystem : IFileSystem
    {
        #region Fields

        /// <summary>
        /// Loaders in registration order; Mount takes the first one that accepts an address, so
        /// position decides precedence. Writes lock _sync and readers work on a snapshot from
        /// ToArrayAtomic.
        /// </summary>
        private readonly List<IFileSystemLoader> _loaders = new List<IFileSystemLoader>();
        /// <summary>
        /// Guards _loaders only; the mount table is a ConcurrentDictionary and needs no extra lock.
        /// </summary>
        private readonly object _sync = new object();
        private readonly FileTransferManager _transferManager;
        /// <summary>
        /// Alias to mount, compared with the default ordinal case-sensitive string comparer; the
        /// values are the root-level directories exposed through IDirectory.Directories.
        /// </summary>
        private readonly ConcurrentDictionary<string, IMount> _mount;
        /// <summary>
        /// Set only by Dispose(bool); Mount, IsMountable, the resolve methods and
        /// GetOrCreateDirectory check it, while Unmount and RegisterFileSystemLoader do not.
        /// </summary>
        private bool _disposed;
        private readonly FileSystemChangedEventDispatcher _dispatcher;

        /// <summary>
        /// Creates a new instance of the <see cref="FileSystem"/> class.
        /// </summary>
        /// <param name="context">
        /// The SynchronizationContext instance.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IFileSystem"/> type.
        /// </returns>
        public static IFileSystem Create(SynchronizationContext context = null)
        {
            // A null context is passed unchanged to the event dispatcher.
            return new FileSystem(context);
        }

        /// <summary>
        /// Presents a snapshot of all available logical drives.
        /// </summary>
        /// <returns>
        /// An arry of <see cref="LogicalDrive"/> instances.
        /// </returns>
        public static IEnumerable<LogicalDrive> LogicalDrives
        {
            get
            {
                // Select is lazy, so each enumeration calls DriveInfo.GetDrives again and reflects
                // the drives present at that moment.
                return DriveInfo.GetDrives().Select(drive => new LogicalDrive(drive));
            }
        }

        /// <summary>
        /// Represents the directory from which the application was started.
        /// </summary>
        public static Address WorkingDirectory
        {
            get
            {
                // Computed on first access and reused for the rest of the process.
                return s_workingDirectory.Value;
            }
        }

        internal FileSystemChangedEventDispatcher Dispatcher
        {
            get
            {
                return _dispatcher;
            }
        }

        private FileSystem(SynchronizationContext context)
        {
            _transferManager = new FileTransferManager(this);
            _dispatcher = new FileSystemChangedEventDispatcher(this, context);
            _mount = new ConcurrentDictionary<string, IMount>();
            // Built-in loaders in this order, so a physical path is offered to the Physical loader
            // before Resource and Zip are asked.
            _loaders = new List<IFileSystemLoader>(
                new IFileSystemLoader[]
                {
                    Physical.FileSystemLoader.Instance,
                    Resource.FileSystemLoader.Instance,
                    Zip.FileSystemLoader.Instance
                });
        }

        #endregion // Fields

        #region IFileSystem

        SynchronizationContext IFileSystem.SynchronizationContext
        {
            get
            {
                return _dispatcher.Context;
            }
        }

        IFileTransferManager IFileSystem.FileTransferManager
        {
            get
            {
                return _transferManager;
            }
        }

        IEnumerable<IFileSystemLoader> IFileSystem.FileSystemLoaders
        {
            get
            {
                // Hands out a copy so callers cannot change the list and are unaffected by later
                // registrations.
                return _loaders.ToArrayAtomic(_sync);
            }
        }

        event EventHandler<FileSystemChangedEventArgs> IFileSystem.FileSystemChanged
        {
            add
            {
                _dispatcher.FileSystemChanged += value;
            }
            remove
            {
                _dispatcher.FileSystemChanged -= value;
            }
        }

        IDirectory IFileSystem.Mount(Address address, string alias, MountContext context)
        {
            Contract.NotDisposed(_disposed, this);
            Contract.ArgumentNotNull(address, "address");
            Contract.ArgumentNotNull(alias, "alias");
            Contract.ArgumentNotNull(context, "context");
            Contract.Argument(Address.IsNormalized(address), "address");
            Contract.Argument(Address.IsNormalized(alias), "alias");

            // atomic snapshot of file system loaders
            var loaders = _loaders.ToArrayAtomic(_sync);

            // A loader supplied in the context is used as is, without asking it whether it can
            // mount the address.
            var loader = context.Loader ?? loaders.FirstOrDefault(fileSystemLoader => fileSystemLoader.IsMountable(address));
            if (loader == null)
            {
                throw new FileSystemException(ExceptionType.UnknownFileSystem, string.Format("The Address {0} does not reference a valid subsystem.", address.Path), null);
            }

            // Early check for a clearer error; two concurrent callers can both pass it, which the
            // TryAdd below catches.
            if (_mount.ContainsKey(alias))
            {
                throw new FileSystemException(ExceptionType.DirectoryAlreadyExists, string.Format("The mount operation failed because the alias {0} is already in use.", alias), null);
            }

            // Every exception in this block, including the FileSystemException thrown when TryAdd
            // fails, is rewrapped as CreateDirectoryFailed with the original as inner exception.
            try
            {
                // NOTE: In case loader.Mount throws we can seamlessly rethrow the exception since we did not insert anything in our mount table.
                var mount = loader.Mount(address, this, alias, context);
              
                // Fails when another thread added the same alias between the check above and this
                // call.
                if (!_mount.TryAdd(alias, mount))
                {
                    throw new FileSystemException(ExceptionType.CreateDirectoryFailed, string.Format("The mount operation failed because the alias {0} is already in use.", alias), null);
                }
                
                return mount;
            }
            catch (Exception ex)
            { 
                throw new FileSystemException(ExceptionType.CreateDirectoryFailed, string.Format("The mount operation for alias {0} failed.", alias), ex);
            }
        }

        void IFileSystem.Unmount(string alias)
        {
            Contract.ArgumentNotNull(alias, "alias");
            IMount mount = null;
            // Removal happens first so no other caller can reach the mount while it is being
            // disposed.
            if (_mount.TryRemove(alias, out mount))
            {
                mount.Dispose();
                return;
                
            }
            // An unknown alias yields an ArgumentException rather than a FileSystemException.
            throw new ArgumentException("The " + alias + " does not exist.", "alias");
        }

        bool IFileSystem.IsMountable(Address address)
        {
            Contract.NotDisposed(_disposed, this);
            Contract.ArgumentNotNull(address, "address");
            Contract.Argument(Address.IsNormalized(address), "address");

            // Considers only registered loaders; a loader that would be passed through a
            // MountContext plays no part here.
            return _loaders.ToArrayAtomic(_sync).Any(loader => loader.IsMountable(address));
        }

        void IFileSystem.RegisterFileSystemLoader(IFileSystemLoader loader)
        {
            Contract.ArgumentNotNull(loader, "loader");

            lock (_sync)
            {
                // Names are compared with ==, so ordinal and case-sensitive; a new loader is
                // appended after the built-ins and is only reached for addresses they all reject.
                if (_loaders.Any(existingLoader => existingLoader.Name == loader.Name))
                {
                    throw new FileSystemException(ExceptionType.FileSystemLoaderWithSameNameAlreadyExists, "A FileSystemLoader with the name " + loader.Name + " already exists.", null);
                }

                _loaders.Add(loader);
            }
        }

        /// <summary>
        /// Resolves a directory address into an instance of <see cref="IDirectory"/>.
        /// </summary>
        /// <param name="address">
        /// The directory address.
        /// </param>
        /// <param name="flags">
        /// The <see cref="ResolveFlags"/> combination used to populate the resolved content.
        /// </param>
        /// <returns>
        /// An instance of <see cref="IDirectory"/> for the specified directory address.
        /// </returns>
        IDirectory IEntryResolver.ResolveDirectory(Address address, ResolveFlags flags)
        {
            Contract.NotDisposed(_disposed, this);
            Contract.ArgumentNotNull(address, "address");
            Contract.Argument(Address.IsNormalized(address), "address");

            // This instance is passed as the root the resolution starts from.
            return EntryResolveUtil.ResolveDirectory(this, address, flags);
        }

        IFile IEntryResolver.ResolveFile(Address address, ResolveFlags flags)
        {
            Contract.NotDisposed(_disposed, this);
            Contract.ArgumentNotNull(address, "address");
            Contract.Argument(Address.IsNormalized(address), "address");

            return EntryResolveUtil.ResolveFile(this, address, flags);
        }

        #endregion // IFileSystem

        #region IDirectory

        IEnumerable<IDirectory> IDirectory.Directories
        {
            get
            {
                // Returns the live values of the mount table, so mounts added or removed later
                // show up in it.
                return _mount.Values;
            }
        }

        IEnumerable<IFile> IDirectory.Files
        {
            get
            {
                // The root never holds files; yield break produces an empty sequence.
                yield break;
            }
        }

        void IDirectory.Delete()
        {
            throw new FileSystemException(ExceptionType.InvalidOperationException, "The Delete operation is not supported at root level.", null);
        }

        void IDirectory.Create()
        {
            throw new FileSystemException(ExceptionType.InvalidOperationException, "The Create operation is not supported at root level.", null);
        }

        IDirectory IDirectory.GetOrCreateDirectory(string name, GetOrCreateFlags flags)
        {
            Contract.NotDisposed(_disposed, this);
            Contract.ArgumentNotNull(name, "name");
            Contract.Argument(Address.IsNormalized(name), "name");

            IMount mount = null;
            // Nothing is created here: without ThrowIfNonExistent a missing alias returns null.
            if (!_mount.TryGetValue(name, out mount) && flags.HasFlag(GetOrCreateFlags.ThrowIfNonExistent))
            {
                throw new FileSystemException(ExceptionType.DirectoryDoesNotExist, string.Format("The directory {0} does not exist.", name), null);
            }
            return mount;
        }

        IFile IDirectory.GetOrCreateFile(string name, GetOrCreateFlags flags)
        {
            throw new FileSystemException(ExceptionType.InvalidOperationException, "A file can not be created at root level.", null);
        }

        #endregion // IDirectory

        #region IEntry

        bool IEntry.IsExisting
        {
            get
            {
                // The root exists for as long as the instance does.
                return true;
            }
        }

        Address IEntry.Address
        {
            get
            {
                // The root always reports the shared root address, whatever the mounts are.
                return Address.Root;
            }
        }

        IDirectory IEntry.Parent
        {
            get
            {
                // Null marks the top of the hierarchy for callers walking up through Parent.
                return null;
            }
        }

        TResult IEntry.Accept<TState, TResult>(IEntryVisitor<TState, TResult> visitor, TState state)
        {
            // Calls the visitor's Visit overload for this entry together with the caller's state.
            return visitor.Visit(this, state);
        }

        #endregion // IEntry

        #region IDisposable

        void Dispose(bool disposing)
        {
            // A second call, or a call with disposing false, does nothing.
            if (disposing && !_disposed)
            {
                // Disposes each mount before clearing the table, so no mount is dropped without
                // being released.
                foreach (var mount in _mount.Values)
                {
                    mount.Dispose();
                }
                _mount.Clear();
                _disposed = true;
            }
        }

        /// <summary>
        /// Releases all resources used by an instance of the <see cref="FileSystem"/> class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion // IDisposable

        /// <summary>
        /// Runs once on first access to WorkingDirectory and takes the directory that contains the
        /// entry assembly.
        /// </summary>
        private static readonly Lazy<Address> s_workingDirectory = new Lazy<Address>(() => new Address(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)));
    }
}
