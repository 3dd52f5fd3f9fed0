/*
 * Loader named Physical that accepts any address whose operating system path is an existing
 * directory, and mounts that directory. Mount repeats the existence check, so a directory removed
 * since IsMountable leads to UnknownFileSystem instead of a mount of nothing.
 */
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.FileSystem.Physical
{
  /// <summary>
  /// Mounts an existing directory of the operating system.
  /// </summary>
  internal sealed class FileSystemLoader : IFileSystemLoader
  {
    /// <summary>
    /// Single shared instance; the private constructor keeps others from being made.
    /// </summary>
    public static readonly IFileSystemLoader Instance = new FileSystemLoader();

    private FileSystemLoader()
    {
    }

    string IFileSystemLoader.Name => "Physical";

    bool IFileSystemLoader.IsMountable(Address address)
    {
      Contract.ArgumentNotNull(address, nameof(address));
      return System.IO.Directory.Exists(Internal.Path.FromAddress(address).Value);
    }

    IMount IFileSystemLoader.Mount(Address address, FileSystem fileSystem, string alias, MountContext context)
    {
      Contract.ArgumentNotNull(address, nameof(address));
      Contract.ArgumentNotNull(fileSystem, nameof(fileSystem));
      Contract.ArgumentNotNull(alias, nameof(alias));
      Contract.ArgumentNotNull(context, nameof(context));

      var path = Internal.Path.FromAddress(address);
      if (!System.IO.Directory.Exists(path.Value))
        throw new FileSystemException(ExceptionType.UnknownFileSystem, $"The Address {address.Path} does not reference a valid subsystem.");

      // The context's Monitor value decides whether the mount watches the directory and reports
      // changes.
      return new Mount(fileSystem, path, alias, context.Monitor);
    }
  }
}
