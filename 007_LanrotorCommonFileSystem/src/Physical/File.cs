/*
 * Wraps one path on the local disk as an IFile and IEntry. Each query goes straight to System.IO
 * with the stored path, so results reflect the disk at the moment of the call. The parent and
 * address are only stored and returned. Opening streams is passed to FileExtensions.TryOpenFile,
 * and contract serialization is passed to DefaultDataContractSerializer with this file as the
 * target.
 */
using System;
using System.IO;
using Lanrotor.Common.FileSystem.Extensions;
using Lanrotor.Common.FileSystem.Internal;

namespace Lanrotor.Common.FileSystem.Physical
{
  /// <summary>
  /// A file of the operating system; nothing is cached, every call reads the disk.
  /// </summary>
  internal sealed class File : IFile
  {
    private readonly IDirectory _parent;
    private readonly string _path;
    private readonly Address _address;

    public File(IDirectory parent, string path, Address address)
    {
      _parent = parent;
      _path = path;
      _address = address;
    }

    public override string ToString()
    {
      return "File (" + _path + ")";
    }

    #region IFile Implementation
    /// <summary>
    /// A file that does not exist counts as not read-only.
    /// </summary>
    bool IFile.IsReadOnly => System.IO.File.Exists(_path) && (System.IO.File.GetAttributes(_path) & FileAttributes.ReadOnly) != 0;

    /// <summary>
    /// Null stands for "no file", which is different from an existing file of length zero.
    /// </summary>
    long? IFile.Size => System.IO.File.Exists(_path) ? new FileInfo(_path).Length : null;

    /// <summary>
    /// Deleting a missing file does nothing. IO and access errors are wrapped as DeleteFailed and
    /// name the file by its address rather than its full path.
    /// </summary>
    void IFile.Delete()
    {
      if (System.IO.File.Exists(_path))
      {
        try
        {
          System.IO.File.Delete(_path);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
          throw new FileSystemException(ExceptionType.DeleteFailed, $"Failed to delete File {_address.Name}.", e);
        }
      }
    }

    Stream IFile.OpenRead()
    {
      // The stream is built inside a factory passed to TryOpenFile. FileShare.Read lets other
      // readers open the file at the same time but blocks writers.
      return FileExtensions.TryOpenFile(
        () => new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.Read),
        0,
        "OpenRead");
    }

    Stream IFile.OpenWrite(OpenWriteFlags flags)
    {
      // With Create the file is made or truncated. Without it FileMode.Open needs the file to
      // exist already. FileShare.None keeps the file exclusive while the stream is open.
      var mode = (flags & OpenWriteFlags.Create) != 0 ? FileMode.Create : FileMode.Open;
      return FileExtensions.TryOpenFile(
        () => new FileStream(_path, mode, FileAccess.Write, FileShare.None),
        0,
        "OpenWrite");
    }
    #endregion

    #region IEntry Implementation
    bool IEntry.IsExisting => System.IO.File.Exists(_path);

    Address IEntry.Address => _address;

    IDirectory IEntry.Parent => _parent;

    TResult IEntry.Accept<TState, TResult>(IEntryVisitor<TState, TResult> visitor, TState state)
    {
      return visitor.Visit(this, state);
    }
    #endregion

    #region IDataContractSerializer Implementation
    /// <summary>
    /// The file serves as its own serializer, so contracts are written to and read from this same
    /// path.
    /// </summary>
    IDataContractSerializer IDataContractSerializerProvider.DataContractSerializer => this;

    void IDataContractSerializer.Serialize<T>(T contract)
    {
      DefaultDataContractSerializer.Serialize<T>(this, contract);
    }

    T IDataContractSerializer.Deserialize<T>()
    {
      return DefaultDataContractSerializer.Deserialize<T>(this);
    }
    #endregion
  }
}
