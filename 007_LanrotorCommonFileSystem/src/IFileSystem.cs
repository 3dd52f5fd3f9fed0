using System;
using System.Collections.Generic;
using System.Threading;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Represents a virtual file system; its root directory holds the mounts.
    /// </summary>
    public interface IFileSystem : IDirectory, IEntryResolver, IDisposable
    {
        /// <summary>Gets the context FileSystemChanged is raised in, or null.</summary>
        SynchronizationContext SynchronizationContext { get; }

        IFileTransferManager FileTransferManager { get; }

        IEnumerable<IFileSystemLoader> FileSystemLoaders { get; }

        event EventHandler<FileSystemChangedEventArgs> FileSystemChanged;

        /// <summary>Mounts the storage at the address under the alias.</summary>
        IDirectory Mount(Address address, string alias, MountContext context);

        void Unmount(string alias);

        bool IsMountable(Address address);

        void RegisterFileSystemLoader(IFileSystemLoader loader);
    }
}
