/*
 * Reads and writes the entries of one zip archive on disk by reopening the file for each operation
 * under a per-instance lock and disposing it before returning. Reads hand back copies: listings
 * come from an array snapshot of the entries, and file contents are extracted into memory streams.
 * Writes go through OpenWrite, whose stream only reaches the archive when it is disposed; that
 * adds or replaces the entry, saves, and raises FileChanged. CreateDirectory raises
 * DirectoryCreated when it saves a new directory entry. An ArchiveAddress's Path is used directly
 * as the entry name.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.FileSystem.Extensions;
using Lanrotor.Common.FileSystem.Internal;

namespace Lanrotor.Common.FileSystem.Zip
{
  internal sealed class Archive
  {
    #region Event Args Classes
    public sealed class DirectoryCreatedEventArgs : EventArgs
    {
      public DirectoryCreatedEventArgs(ArchiveAddress address)
      {
        Address = address;
      }

      public ArchiveAddress Address { get; }
    }

    /// <summary>
    /// IsNewFile is true when no entry existed at the address before the write, so listeners can
    /// tell creation from modification.
    /// </summary>
    public sealed class FileChangedEventArgs : EventArgs
    {
      public FileChangedEventArgs(ArchiveAddress address, bool isNewFile)
      {
        Address = address;
        IsNewFile = isNewFile;
      }

      public ArchiveAddress Address { get; }
      public bool IsNewFile { get; }
    }
    #endregion

    private readonly Internal.Path _path;
    /// <summary>
    /// A factory rather than an open ZipFile: each operation opens a fresh instance, so no handle
    /// stays open between calls.
    /// </summary>
    private readonly Func<ZipFile> _openArchive;
    /// <summary>
    /// Serializes open, modify and save for this instance only; two Archive objects on the same
    /// path do not share it.
    /// </summary>
    private readonly object _sync = new object();
    /// <summary>
    /// The folder is created when the instance is built; OpenArchive sets it as the TempFileFolder
    /// of each opened ZipFile, so temporary files from Save are written there.
    /// </summary>
    private readonly string _tempFile = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData, System.Environment.SpecialFolderOption.Create), "Telvatra GmbH", "Temp")).FullName;

    public Archive(Internal.Path path, string password)
    {
      _path = path;
      // With a visible password, every opened ZipFile gets that password; otherwise the archive is
      // opened without one.
      _openArchive = password.IsVisible() ? (() => new ZipFile(_path.Value) { Password = password }) : (() => new ZipFile(_path.Value));
    }

    public event EventHandler<DirectoryCreatedEventArgs> DirectoryCreated;
    public event EventHandler<FileChangedEventArgs> FileChanged;

    /// <summary>
    /// For an existing file this is the zip check; otherwise the result is whether the parent
    /// folder exists and lacks the read-only attribute, so a new archive can be written there.
    /// </summary>
    public static bool IsArchive(Internal.Path path)
    {
      if (System.IO.File.Exists(path.Value))
        return ZipFile.IsZipFile(path.Value);


      var directory = System.IO.Path.GetDirectoryName(path.Value);

      // Without an existing parent folder no new archive can be written, so the path is rejected.
      if (!System.IO.Directory.Exists(directory))
        return false;

      bool isReadOnly;
      try
      {
        isReadOnly = (new DirectoryInfo(directory).Attributes & FileAttributes.ReadOnly) != 0;
      }
      catch (Exception)
      {
        // Possibly insufficient permissions, assume the archive is writable
        isReadOnly = false;
      }
      return !isReadOnly;
    }

    public ArchiveAddress[] GetChildrenOf(ArchiveAddress address)
    {
      // Each entry below the address is cut to one segment more than the address has, and Distinct
      // merges entries sharing that prefix. Example: from 'a/' (Count 1), 'a/b/c.txt' becomes
      // GetPartialAddress(2) = 'a/b/', and 'a/d.txt' stays 'a/d.txt'.
      return AcquireZipEntries()
        .Select(entry => new { entry, entryAddress = new ArchiveAddress(entry.FileName) })
        .Where(e => address.IsParentOf(e.entryAddress))
        .Select(e => e.entryAddress.GetPartialAddress(1 + address.Count))
        .Distinct()
        .ToArray();
    }

    public long? GetUncompressedSize(ArchiveAddress address)
    {
      lock (_sync)
      {
        using (var archive = OpenArchive())
        {
          // An archive that could not be opened is treated the same as a missing entry.
          if (archive == null)
            return null;

          var entry = archive[address.Path];
          if (entry != null)
            return entry.UncompressedSize;

          return null;
        }
      }
    }

    public void Delete(ArchiveAddress address)
    {
      lock (_sync)
      {
        // Descendants are collected first because AcquireZipEntries takes the same lock and opens
        // its own copy of the archive. Every entry below the address goes, nested ones included.
        var addresses = AcquireZipEntries().Select(entry => new ArchiveAddress(entry.FileName)).Where(address.IsParentOf).ToArray();
        using (var archive = OpenArchive())
        {
          if (archive == null)
            return;

          // A directory known only from the paths below it has no entry of its own.
          if (archive[address.Path] != null)
            archive.RemoveEntry(address.Path);
          foreach (var child in addresses)
          {
            archive.RemoveEntry(child.Path);
          }
          // Removals exist only in memory until Save rewrites the archive; if the save fails, the
          // archive is left unchanged and DeleteFailed is thrown.
          if (!ArchiveExtension.TrySaveZipFile(() => archive.Save(), 0, nameof(Delete)))
            throw new FileSystemException(ExceptionType.DeleteFailed, $"Unable to delete {address}, the file appears to be in use by another thread or process.");
        }
      }
    }

    public bool FileExists(ArchiveAddress address)
    {
      lock (_sync)
      {
        using (var archive = OpenArchive())
        {
          if (archive == null)
            return false;

          return archive[address.Path] != null;
        }
      }
    }

    public bool DirectoryExists(ArchiveAddress address)
    {
      lock (_sync)
      {
        using (var archive = OpenArchive())
        {
          if (archive == null)
            return false;

          // The root counts as existing whenever the archive opens. Otherwise a directory also
          // exists when any entry name starts with its path.
          if (address.IsRoot || archive[address.Path] != null)
            return true;

          return archive.EntryFileNames
            .Any(path => path.StartsWith(address.Path));
        }
      }
    }

    public bool CreateDirectory(ArchiveAddress address)
    {
      var isNewFile = false;
      // Only directory-form addresses, ending in '/', are added; any other address returns false
      // without opening the archive.
      if (address.IsDirectory)
      {
        // A ZipException from opening, adding or saving is swallowed by the catch below, and the
        // result stays false.
        try
        {
          lock (_sync)
          {
            using (var archive = OpenArchive())
            {
              if (archive == null)
                return false;

              // When the entry already exists, isNewFile stays false, so the call returns false
              // and raises no event.
              if (archive[address.Path] == null)
              {
                archive.AddDirectoryByName(address.Path);
                isNewFile = ArchiveExtension.TrySaveZipFile(() => archive.Save(), 0, nameof(CreateDirectory));
              }
            }
          }
          if (isNewFile) DirectoryCreated.Raise(this, new DirectoryCreatedEventArgs(address));
          return isNewFile;
        }
        catch (ZipException)
        {
          //ignore
        }
      }
      return isNewFile;
    }

    public Stream OpenRead(ArchiveAddress address)
    {
      lock (_sync)
      {
        using (var archive = OpenArchive())
        {
          if (archive == null)
            return Stream.Null;

          var entry = archive[address.Path];
          if (entry != null)
          {
            // The entry is fully extracted into memory and rewound, so the returned stream stays
            // readable after the archive is disposed.
            var result = new MemoryStream((int) entry.UncompressedSize);
            entry.Extract(result);
            result.Seek(0, SeekOrigin.Begin);
            return result;
          }
          // A missing entry throws FileNotFound, whereas an archive that cannot be opened yields
          // Stream.Null.
          throw new FileSystemException(ExceptionType.FileNotFound, $"The file {address} could not be found.");
        }
      }
    }

    public Stream OpenWrite(ArchiveAddress address)
    {
      // Nothing touches the archive until this stream is disposed; State carries the target
      // address to Stream_Disposing.
      var stream = new ObservableStream<ArchiveAddress>(new MemoryStream()) { State = address };
      stream.Disposing += Stream_Disposing;
      return stream;
    }

    private ZipFile OpenArchive()
    {
      var zipFile = ArchiveExtension.TryOpenZipFile(() => _openArchive(), 0, nameof(OpenArchive));
      if (zipFile != null)
        zipFile.TempFileFolder = this._tempFile;
      return zipFile;
    }

    /// <summary>
    /// Copies the entries into an array before the archive is disposed, or returns an empty array
    /// if it could not be opened.
    /// </summary>
    private ZipEntry[] AcquireZipEntries()
    {
      lock (_sync)
      {
        using (var archive = OpenArchive())
        {
          if (archive == null)
            return new ZipEntry[0];

          return archive.Entries.ToArray();
        }
      }
    }

    /// <summary>
    /// Handles disposal of a stream from OpenWrite: its buffered bytes become the entry at its
    /// address, added or replaced, and the archive is saved.
    /// </summary>
    private void Stream_Disposing(object sender, ObservableStream<ArchiveAddress>.DisposingEventArgs e)
    {
      // Unsubscribed first, so this handler runs at most once for each stream.
      e.Stream.Disposing -= Stream_Disposing;
      try
      {
        bool isNewFile = false;
        var address = e.Stream.State;
        lock (_sync)
        {
          using (var archive = OpenArchive())
          {
            // If the archive cannot be opened, the handler returns without writing anything or
            // raising FileChanged.
            if (archive == null)
              return;

            isNewFile = archive[address.Path] == null;
            // Rewound because the writer leaves the position at the end; without this the entry
            // would not get the content from the start.
            e.Stream.Seek(0, SeekOrigin.Begin);
            if (isNewFile)
              archive.AddEntry(address.Path, e.Stream);
            else
              archive.UpdateEntry(address.Path, e.Stream);
            if (!ArchiveExtension.TrySaveZipFile(() => archive.Save(), 0, nameof(Stream_Disposing)))
              throw new FileSystemException(ExceptionType.FileOpenFailed, "Unable to write file, the file appears to be in use by another thread or process.");
          }
        }
        // FileChanged is raised only after a successful save, outside the lock; Mount turns it
        // into Created or Modified.
        FileChanged.Raise(this, new FileChangedEventArgs(address, isNewFile));
      }
      catch (ZipException zipException)
      {
        // ZIP and IO failures are rethrown as FileOpenFailed with the original as the inner
        // exception; the FileSystemException from a failed save passes through unwrapped.
        throw new FileSystemException(ExceptionType.FileOpenFailed, "Unable to write file.", zipException);
      }
      catch (IOException ioException)
      {
        throw new FileSystemException(ExceptionType.FileOpenFailed, "Unable to write file, the file appears to be in use by another thread or process.", ioException);
      }
    }
  }
}
