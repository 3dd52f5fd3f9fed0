using System;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Represents the root directory of a storage mounted under an alias.
    /// </summary>
    public interface IMount : IDirectory, IDisposable
    {
        /// <summary>Gets the alias the storage is mounted under.</summary>
        string Alias { get; }
    }
}
