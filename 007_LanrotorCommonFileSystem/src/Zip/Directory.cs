/*
 * Implements a directory inside a zip archive by handing existence checks, listing, creation and
 * deletion to Archive, and builds each child with both its archive address and a parent-relative
 * Address. Lookups by name check the cache first and only query the archive on a miss, so a cached
 * child is returned as it is. Every cache access locks SyncRoot, which Entry shares across all zip
 * entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Collections;
using Lanrotor.Common.Collections.Extensions;
using Lanrotor.Common.Extensions;
using Ionic.Zip;

namespace Lanrotor.Common.FileSystem.Zip
{
  /// <summary>
  /// Child entries are held weakly; listings are rebuilt from the archive, reusing live instances.
  /// </summary>
  internal sealed class Directory : Entry, IDirectory
  {
    /// <summary>
    /// Set at construction and changed only by this object's Create and Delete; IsExisting never
    /// rechecks the archive.
    /// </summary>
    private bool _exists;
    private readonly WeakRefList<Directory> _directories = new WeakRefList<Directory>();
    private readonly WeakRefList<File> _files = new WeakRefList<File>();

    public Directory(IDirectory parent, Archive archive, ArchiveAddress archiveAddress, Address address, bool exists) : base(parent, archive, archiveAddress, address)
    {
      _exists = exists;
    }

    protected override bool IsExisting => _exists;

    protected override TResult Visit<TState, TResult>(IEntryVisitor<TState, TResult> visitor, TState state)
    {
      return visitor.Visit(this, state);
    }

    #region Helpers
    private IEnumerable<T> GetEntries<T>(WeakRefList<T> entries, Predicate<ArchiveAddress> filter, Func<ArchiveAddress, T> factory)
      where T : Entry
    {
      T[] original = null;
      lock (SyncRoot)
      {
        // Listings always read the archive, since the cache may hold only children fetched by
        // name.
        entries.Shrink(out original);
      }

      var created = new List<T>();
      // The archive is read between the two locked sections, so SyncRoot is not held while Archive
      // takes its own lock.
      var addresses =
        Archive.GetChildrenOf(ArchiveAddress)
        .Where(address => filter(address))
        .ToArray();

      lock (SyncRoot)
      {
        foreach (var address in addresses)
        {
          // Reuse goes by exact entry path; only addresses without a cached match go through the
          // factory and into the cache.
          var existing = original.FirstOrDefault(entry => entry.ArchiveAddress.Equals(address));
          if (existing != null)
            created.Add(existing);
          else
          {
            var value = factory(address);
            entries.Insert(value);
            created.Add(value);
          }
        }
        // Returned as a new array, so callers never iterate the cache itself.
        return created.ToArray();
      }
    }

    private bool TryGetEntry<TEntry>(WeakRefList<TEntry> entries, string name, out TEntry result)
      where TEntry : Entry
    {
      result = null;

      lock (SyncRoot)
      {
        // Matches on Address.Name only; keeping directories and files in separate lists stops the
        // two kinds from mixing.
        var index = entries.IndexOf(entry => entry.Address.Name == name);
        if (index > -1) result = entries[index];
      }
      return result != null;
    }
    #endregion

    #region IDirectory Implementation
    IEnumerable<IDirectory> IDirectory.Directories
    {
      get
      {
        // Children listed from the archive already exist, so they are built with exists set to
        // true.
        return GetEntries(_directories,
          address => address.IsDirectory,
          address => new Directory(this, Archive, address, new Address(Address, address.Name), true)
        );
      }
    }

    IEnumerable<IFile> IDirectory.Files
    {
      get
      {
        return GetEntries(_files,
          address => !address.IsDirectory,
          address => new File(this, Archive, address, new Address(Address, address.Name)));
      }
    }

    void IDirectory.Delete()
    {
      if (_exists)
      {
        try
        {
          // _exists is cleared only after Archive.Delete returns. A FileSystemException from a
          // failed save propagates unchanged and leaves _exists true.
          Archive.Delete(ArchiveAddress);
          _exists = false;
        }
        catch (ZipException zipException)
        {
          throw new FileSystemException(ExceptionType.DeleteFailed, $"Failed to delete Directory {Address.Name}.", zipException);
        }
      }
    }

    void IDirectory.Create()
    {
      // CreateDirectory returns true only when it saved a new directory entry, and _exists takes
      // that result.
      if (!_exists)
        _exists = Archive.CreateDirectory(ArchiveAddress);
    }

    IDirectory IDirectory.GetOrCreateDirectory(string name, GetOrCreateFlags flags)
    {
      Directory directory;
      if (!TryGetEntry(_directories, name, out directory))
      {
        var address = ArchiveAddress.AppendDirectory(name);
        var exists = Archive.DirectoryExists(address);
        // When neither flag is set, a missing directory is still built and cached with exists
        // false, so a later Create can add it.
        if (!exists)
        {
          if (flags.HasFlag(GetOrCreateFlags.ThrowIfNonExistent))
            throw new FileSystemException(ExceptionType.DirectoryDoesNotExist, $"The Directory {address.Path} does not exist.");
          else if (flags.HasFlag(GetOrCreateFlags.NullIfNonExistent))
            return null;
        }

        lock (SyncRoot)
        {
          directory = _directories.AddAndGet(new Directory(this, Archive, address, new Address(Address, name), exists));
        }
      }
      return directory;
    }

    IFile IDirectory.GetOrCreateFile(string name, GetOrCreateFlags flags)
    {
      File file;
      if (!TryGetEntry(_files, name, out file))
      {
        var address = ArchiveAddress.AppendFile(name);
        // Flags are handled as for directories, but File is built without an existence flag.
        if (!Archive.FileExists(address))
        {
          if ((flags & GetOrCreateFlags.ThrowIfNonExistent) != 0)
            throw new FileSystemException(ExceptionType.FileNotFound, $"The File {address.Path} does not exist.");
          else if ((flags & GetOrCreateFlags.NullIfNonExistent) != 0)
            return null;
        }

        lock (SyncRoot)
        {
          file = _files.AddAndGet(new File(this, Archive, address, new Address(Address, name)));
        }
      }
      return file;
    }
    #endregion
  }
}
