using System.IO;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Represents a file inside a virtual file system.
    /// </summary>
    public interface IFile : IEntry, IDataContractSerializerProvider, IDataContractSerializer
    {
        /// <summary>Gets whether the file can only be read.</summary>
        bool IsReadOnly { get; }

        /// <summary>Gets the size of the file content in bytes, or null when unknown.</summary>
        long? Size { get; }

        /// <summary>Deletes the file from its storage.</summary>
        void Delete();

        /// <summary>Opens the file content for reading.</summary>
        Stream OpenRead();

        /// <summary>Opens the file content for writing.</summary>
        Stream OpenWrite(OpenWriteFlags flags);
    }
}
