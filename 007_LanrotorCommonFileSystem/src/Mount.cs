/*
 * Abstract base for a mount that implements IMount by forwarding every explicit IDirectory and
 * IEntry member to a root IDirectory supplied by the subclass, and IMount.Alias to the subclass's
 * Alias. Subclasses report changes through the Raise helpers, which go to the owning FileSystem's
 * Dispatcher. Dispose(bool) does nothing here and is the hook a subclass overrides to release its
 * own resources.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.FileSystem
{
    public abstract class Mount : IMount
    {
        protected Mount(FileSystem fileSystem)
        {
            Lanrotor.Common.Validation.Contract.ArgumentNotNull(fileSystem, "fileSystem");

            FileSystem = fileSystem;
        }

        /// <summary>
        /// Typed as the concrete FileSystem rather than IFileSystem because the Raise helpers need
        /// its Dispatcher.
        /// </summary>
        protected FileSystem FileSystem
        {
            get;
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Reports a change that has no previous address, such as a create, modify or delete.
        /// </summary>
        protected void Raise(FileSystemChangeType type, Address path, bool isFile)
        {
            FileSystem.Dispatcher.Raise(type, path, isFile);
        }

        /// <summary>
        /// Overload for renames, carrying the address the entry had before the change.
        /// </summary>
        protected void Raise(FileSystemChangeType type, Address path, Address pathBeforeRename, bool isFile)
        {
            FileSystem.Dispatcher.Raise(type, path, pathBeforeRename, isFile);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Directory is read on every call and nothing is cached, so a subclass that returns a
        /// different instance changes what later calls see.
        /// </summary>
        IEnumerable<IDirectory> IDirectory.Directories
        {
            get
            {
                return Directory.Directories;
            }
        }

        IEnumerable<IFile> IDirectory.Files
        {
            get
            {
                return Directory.Files;
            }
        }

        void IDirectory.Delete()
        {
            Directory.Delete();
        }

        void IDirectory.Create()
        {
            Directory.Create();
        }

        IDirectory IDirectory.GetOrCreateDirectory(string name, GetOrCreateFlags flags)
        {
            return Directory.GetOrCreateDirectory(name, flags);
        }

        IFile IDirectory.GetOrCreateFile(string name, GetOrCreateFlags flags)
        {
            return Directory.GetOrCreateFile(name, flags);
        }

        bool IEntry.IsExisting
        {
            get
            {
                return Directory.IsExisting;
            }
        }

        Address IEntry.Address
        {
            get
            {
                return Directory.Address;
            }
        }

        IDirectory IEntry.Parent
        {
            get
            {
                return Directory.Parent;
            }
        }

        TResult IEntry.Accept<TState, TResult>(IEntryVisitor<TState, TResult> visitor, TState state)
        {
            // Directory is typed as IDirectory, so Accept is called through the interface and also
            // reaches an explicit implementation on the directory.
            return Directory.Accept(visitor, state);
        }

        string IMount.Alias
        {
            get
            {
                return Alias;
            }
        }

        protected abstract string Alias { get; }

        /// <summary>
        /// Every forwarded IDirectory and IEntry member of this class reads this property.
        /// </summary>
        protected abstract IDirectory Directory { get; }
    }
}
