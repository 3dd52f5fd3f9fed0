using System;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>Represents a change to the file system.</summary>
    public sealed class FileSystemChangedEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="FileSystemChangedEventArgs"/> class.</summary>
        internal FileSystemChangedEventArgs(IFileSystem fileSystem, FileSystemChangeType type, Address address, Address addressBeforeRename, bool isFile)
        {
            // All values are set once here; the private setters keep the arguments immutable after
            // construction.
            IsFile = isFile;
            FileSystem = fileSystem;
            ChangeType = type;
            Address = address;
            // Null unless the change is a rename; the single-address Raise overload always passes
            // null.
            AddressBeforeRename = addressBeforeRename;
        }

        /// <summary>Gets whether the path is a file, otherwise it is a directory.</summary>
        public bool IsFile { get; private set; }

        /// <summary>Gets the file system in which the change took place.</summary>
        public IFileSystem FileSystem { get; private set; }

        /// <summary>Gets the type of change to the file system.</summary>
        public FileSystemChangeType ChangeType { get; private set; }

        /// <summary>Gets the path of the directory or filen that has been deleted/modified/renamed.</summary>
        public Address Address { get; private set; }

        /// <summary>Gets the path of the changed directory if event is rename.</summary>
        public Address AddressBeforeRename { get; private set; }
    }
}
