/*
 * Maps a virtual directory onto an operating system directory path. Every child listing and
 * existence check queries the disk at call time. Children are built as new objects whose address
 * extends this one's by the child's name. IO and access failures of the disk calls are rethrown as
 * FileSystemException, with the original kept as the inner exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lanrotor.Common.FileSystem.Physical
{
  /// <summary>
  /// A directory of the operating system; nothing is cached, every call reads the disk.
  /// </summary>
  internal sealed class Directory : IDirectory
  {
    private readonly IDirectory _parent;
    private readonly string _path;
    private readonly Address _address;

    public Directory(IDirectory parent, string path, Address address)
    {
      _parent = parent;
      _path = path;
      _address = address;
    }

    public override string ToString()
    {
      return "Directory (" + _path + ")";
    }

    #region IDirectory Implementation
    IEnumerable<IDirectory> IDirectory.Directories
    {
      get
      {
        // A missing directory lists as empty instead of throwing, so an entry handed out before
        // Create can still be enumerated.
        if (!System.IO.Directory.Exists(_path))
          return Enumerable.Empty<IDirectory>();

        // ToArray takes a snapshot, so the returned list does not follow later changes on disk.
        return System.IO.Directory.GetDirectories(_path)
          .Select(path => (IDirectory)new Directory(this, path, new Address(_address, System.IO.Path.GetFileName(path))))
          .ToArray();
      }
    }

    IEnumerable<IFile> IDirectory.Files
    {
      get
      {
        if (!System.IO.Directory.Exists(_path))
          return Enumerable.Empty<IFile>();

        return System.IO.Directory.GetFiles(_path)
          .Select(path => (IFile)new File(this, path, new Address(_address, System.IO.Path.GetFileName(path))))
          .ToArray();
      }
    }

    void IDirectory.Create()
    {
      try
      {
        System.IO.Directory.CreateDirectory(_path);
      }
      catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
      {
        throw new FileSystemException(ExceptionType.CreateDirectoryFailed, $"Failed to create Directory {_address.Name}.", e);
      }
    }

    void IDirectory.Delete()
    {
      // Deleting a directory that is already gone does nothing; the true argument removes all of
      // its content recursively.
      if (System.IO.Directory.Exists(_path))
      {
        try
        {
          System.IO.Directory.Delete(_path, true);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
          throw new FileSystemException(ExceptionType.DeleteFailed, $"Failed to delete Directory {_address.Name}.", e);
        }
      }
    }

    IDirectory IDirectory.GetOrCreateDirectory(string name, GetOrCreateFlags flags)
    {
      var path = System.IO.Path.Combine(_path, name);
      if (!System.IO.Directory.Exists(path))
      {
        // ThrowIfNonExistent wins when both flags are set. With neither flag, a Directory for the
        // missing path is returned, so Create can make it later.
        if ((flags & GetOrCreateFlags.ThrowIfNonExistent) != 0)
          throw new FileSystemException(ExceptionType.DirectoryDoesNotExist, $"The Directory {path} does not exist.");
        else if ((flags & GetOrCreateFlags.NullIfNonExistent) != 0)
          return null;
      }
      // The directory either exists or was allowed to be missing; nothing is created on disk here.
      return new Directory(this, path, new Address(_address, name));
    }

    IFile IDirectory.GetOrCreateFile(string name, GetOrCreateFlags flags)
    {
      var path = System.IO.Path.Combine(_path, name);
      // Same flag rules as for directories; without flags, a missing file comes back as an entry
      // whose IsExisting is false.
      if (!System.IO.File.Exists(path))
      {
        if ((flags & GetOrCreateFlags.ThrowIfNonExistent) != 0)
          throw new FileSystemException(ExceptionType.FileNotFound, $"The File {path} does not exist.");
        else if ((flags & GetOrCreateFlags.NullIfNonExistent) != 0)
          return null;
      }
      return new File(this, path, new Address(_address, name));
    }
    #endregion

    #region IEntry Implementation
    bool IEntry.IsExisting => System.IO.Directory.Exists(_path);

    Address IEntry.Address => _address;

    IDirectory IEntry.Parent => _parent;

    TResult IEntry.Accept<TState, TResult>(IEntryVisitor<TState, TResult> visitor, TState state)
    {
      return visitor.Visit(this, state);
    }
    #endregion
  }
}
