using System.Collections.Generic;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Represents a directory inside a virtual file system.
    /// </summary>
    public interface IDirectory : IEntry
    {
        /// <summary>Gets the child directories.</summary>
        IEnumerable<IDirectory> Directories { get; }

        /// <summary>Gets the child files.</summary>
        IEnumerable<IFile> Files { get; }

        /// <summary>Creates the directory in its storage.</summary>
        void Create();

        /// <summary>Deletes the directory and its content from its storage.</summary>
        void Delete();

        /// <summary>
        /// Gets the child directory of the specified name. Without flags a missing directory is
        /// returned as not existing, so it can be created.
        /// </summary>
        IDirectory GetOrCreateDirectory(string name, GetOrCreateFlags flags = 0);

        /// <summary>
        /// Gets the child file of the specified name. Without flags a missing file is returned as
        /// not existing, so it can be written.
        /// </summary>
        IFile GetOrCreateFile(string name, GetOrCreateFlags flags = 0);
    }
}
