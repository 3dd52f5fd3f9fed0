/*
 * Presents a directory of an IFileSystem as a root. The View itself is the root directory at
 * Address.Root, and its children are wrapped in the view's Directory and File types. Addresses are
 * converted between their absolute form under the base directory and the view-relative form. The
 * View subscribes to the file system's FileSystemChanged, forwards only events under the base
 * directory with relative addresses, and unsubscribes on Dispose. Address resolution is handed to
 * EntryResolveUtil with the View as its root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.FileSystem.Internal;
using Lanrotor.Common.FileSystem.VirtualView;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.FileSystem
{
    public sealed class View : IDirectory, IEntryResolver, IDisposable
    {
        private readonly IFileSystem _fileSystem;
        private readonly IDirectory _baseDirectory;
        private bool _disposed;

        public View(IFileSystem fileSystem, IDirectory baseDirectory)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(fileSystem, "fileSystem");
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(baseDirectory, "baseDirectory");

            _fileSystem = fileSystem;
            // The file system keeps a reference to this View through the handler until Dispose
            // removes it.
            _fileSystem.FileSystemChanged += FileSystem_FileSystemChanged;
            _baseDirectory = baseDirectory;
        }

        public event EventHandler<FileSystemChangedEventArgs> FileSystemChanged;

        public IDirectory Root
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Strips the base directory's path as a prefix. Example: with base "/data" and path
        /// "/data/logs/a.txt", Substring(5) leaves "/logs/a.txt". The base directory itself maps to
        /// Address.Root.
        /// </summary>
        public Address RelativePathOf(Address path)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(path, "path");
            Lanrotor.Common.Validation.Contract.Argument(
                _baseDirectory.Address.IsParentOf(path),
                "path",
                "path must be a child of the View's base directory."
            );

            if (path.Path == Address.Root.Path)
            {
                return Address.Root;
            }
            else if (path.Path == _baseDirectory.Address.Path)
            {
                return Address.Root;
            }

            return new Address(path.Path.Substring(_baseDirectory.Address.Path.Length));
        }

        /// <summary>
        /// The inverse of RelativePathOf: joins a view-relative address onto the base directory's
        /// address.
        /// </summary>
        public Address AbsolutePathOf(Address path)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(path, "path");

            return _baseDirectory.Address.Join(path);
        }

        /// <summary>
        /// Requires a normalized address. Because the View is the resolver's root, the address is
        /// interpreted relative to the base directory.
        /// </summary>
        public IDirectory ResolveDirectory(Address address, ResolveFlags flags)
        {
            Lanrotor.Common.Validation.Contract.NotDisposed(_disposed, this);
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(address, "address");
            Lanrotor.Common.Validation.Contract.Argument(Address.IsNormalized(address), "address");

            return EntryResolveUtil.ResolveDirectory(this, address, flags);
        }

        public IFile ResolveFile(Address address, ResolveFlags flags)
        {
            Lanrotor.Common.Validation.Contract.NotDisposed(_disposed, this);
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(address, "address");
            Lanrotor.Common.Validation.Contract.Argument(Address.IsNormalized(address), "address");

            return EntryResolveUtil.ResolveFile(this, address, flags);
        }

        /// <summary>
        /// Only unsubscribes. The file system and the base directory are passed in from outside and
        /// are not disposed here.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed && disposing)
            {
                _disposed = true;
                _fileSystem.FileSystemChanged -= FileSystem_FileSystemChanged;
            }
        }

        /// <summary>
        /// Events whose address lies outside the base directory are not forwarded, and that
        /// includes an entry renamed from inside the base to outside it.
        /// </summary>
        private void FileSystem_FileSystemChanged(object sender, FileSystemChangedEventArgs e)
        {
            if (_baseDirectory.Address.IsParentOf(e.Address))
            {
                var relativeAddress = RelativePathOf(e.Address);
                // A null old address means the change is not a rename, and it stays null. An entry
                // moved in from outside the base directory has just appeared in the view, so it is
                // reported as created, with no old address.
                var movedIn = e.AddressBeforeRename != null && !_baseDirectory.Address.IsParentOf(e.AddressBeforeRename);
                var relativeAddressBeforeRename = e.AddressBeforeRename != null && !movedIn
                    ? RelativePathOf(e.AddressBeforeRename)
                    : null;

                // The original FileSystem is passed through unchanged, while both addresses are
                // relative to the View.
                FileSystemChanged.Raise(
                    this,
                    new FileSystemChangedEventArgs(
                        e.FileSystem,
                        movedIn ? FileSystemChangeType.Created : e.ChangeType,
                        relativeAddress,
                        relativeAddressBeforeRename,
                        e.IsFile
                    )
                );
            }
        }

        IDirectory IEntryResolver.ResolveDirectory(Address address, ResolveFlags flags)
        {
            return ResolveDirectory(address, flags);
        }

        IFile IEntryResolver.ResolveFile(Address address, ResolveFlags flags)
        {
            return ResolveFile(address, flags);
        }

        IEnumerable<IDirectory> IDirectory.Directories
        {
            get
            {
                // Wrappers are created lazily and afresh on every enumeration, each tied to this
                // View.
                return _baseDirectory.Directories.Select(directory => (IDirectory)new Directory(this, directory));
            }
        }

        IEnumerable<IFile> IDirectory.Files
        {
            get
            {
                return _baseDirectory.Files.Select(file => (IFile)new File(this, file));
            }
        }

        void IDirectory.Create()
        {
            _baseDirectory.Create();
        }

        /// <summary>
        /// Always throws, because the view root cannot remove itself.
        /// </summary>
        void IDirectory.Delete()
        {
            throw new InvalidOperationException("The directory wrapped by a View must not be deleted.");
        }

        /// <summary>
        /// A null result from the base directory passes through as null rather than being wrapped.
        /// </summary>
        IDirectory IDirectory.GetOrCreateDirectory(string name, GetOrCreateFlags flags)
        {
            var directory = _baseDirectory.GetOrCreateDirectory(name, flags);

            return directory != null
                ? new Directory(this, directory)
                : null
                ;
        }

        IFile IDirectory.GetOrCreateFile(string name, GetOrCreateFlags flags)
        {
            var file = _baseDirectory.GetOrCreateFile(name, flags);

            return file != null
                ? new File(this, file)
                : null
                ;
        }

        bool IEntry.IsExisting
        {
            get
            {
                return _baseDirectory.IsExisting;
            }
        }

        Address IEntry.Address
        {
            get
            {
                // The root always reports Address.Root, and Parent is null, so no walk upward
                // leaves the view.
                return Address.Root;
            }
        }

        IDirectory IEntry.Parent
        {
            get
            {
                return null;
            }
        }

        TResult IEntry.Accept<TState, TResult>(IEntryVisitor<TState, TResult> visitor, TState state)
        {
            // Visitors see the View itself rather than the wrapped base directory.
            return visitor.Visit(this, state);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
