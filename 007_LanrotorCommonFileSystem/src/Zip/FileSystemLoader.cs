using System.IO;
using Lanrotor.Common.FileSystem.Internal;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.FileSystem.Zip
{
  internal sealed class FileSystemLoader : IFileSystemLoader
  {
    public static readonly IFileSystemLoader Instance = new FileSystemLoader();

    private FileSystemLoader()
    {
    }

    /// <summary>
    /// Accepts a path when it is a zip file or when no file exists there and its folder exists and is not read-only, so a
    /// new archive can be mounted at a path that does not exist yet; Archive.IsArchive makes both checks.
    /// </summary>
    private bool IsArchive(Internal.Path path)
    {
      return Archive.IsArchive(path);
    }

    string IFileSystemLoader.Name => "Zip";

    bool IFileSystemLoader.IsMountable(Address address)
    {
      Contract.ArgumentNotNull(address, nameof(address));
      return IsArchive(Internal.Path.FromAddress(address));
    }

    IMount IFileSystemLoader.Mount(Address address, FileSystem fileSystem, string alias, MountContext context)
    {
      Contract.ArgumentNotNull(address, nameof(address));
      Contract.ArgumentNotNull(fileSystem, nameof(fileSystem));
      Contract.ArgumentNotNull(alias, nameof(alias));
      Contract.ArgumentNotNull(context, nameof(context));

      // Mount runs the same check as IsMountable so a direct call fails with UnknownFileSystem
      // instead of opening a non-archive.
      var path = Internal.Path.FromAddress(address);
      if (!IsArchive(path))
        throw new FileSystemException(ExceptionType.UnknownFileSystem, $"The Address {address.Path} does not reference a valid subsystem.");

      return new Mount(fileSystem, path, alias);
    }
  }
}
