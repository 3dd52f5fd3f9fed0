/*
 * Loader named Resource that accepts an existing .dll or .exe file holding a managed assembly. It
 * loads that file with Assembly.LoadFrom and mounts the assembly's embedded resources read-only.
 * Mount repeats the check, so a file that changed since IsMountable yields UnknownFileSystem.
 */
using System;
using System.IO;
using System.Reflection;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.FileSystem.Resource
{
  /// <summary>
  /// Mounts the embedded resources of an assembly file (.dll or .exe), read-only.
  /// </summary>
  internal sealed class FileSystemLoader : IFileSystemLoader
  {
    public static readonly IFileSystemLoader Instance = new FileSystemLoader();

    private FileSystemLoader()
    {
    }

    /// <summary>
    /// Accepts an existing .dll or .exe file that holds a managed assembly.
    /// </summary>
    private static bool IsAssembly(Internal.Path path)
    {
      var extension = System.IO.Path.GetExtension(path.Value);
      // Cheap checks come first: the file must exist and its extension is compared
      // case-insensitively. So "App.DLL" passes, while "lib.so" fails before the file is ever
      // opened.
      if (!System.IO.File.Exists(path.Value)
          || !(extension.Equals(".dll", StringComparison.OrdinalIgnoreCase) || extension.Equals(".exe", StringComparison.OrdinalIgnoreCase)))
        return false;

      try
      {
        // Reads only the assembly's identity without loading it. A non-managed binary throws
        // BadImageFormatException and an unreadable file throws IOException; both are mapped to
        // false.
        AssemblyName.GetAssemblyName(path.Value);
        return true;
      }
      catch (BadImageFormatException)
      {
        return false;
      }
      catch (IOException)
      {
        return false;
      }
    }

    string IFileSystemLoader.Name => "Resource";

    bool IFileSystemLoader.IsMountable(Address address)
    {
      Contract.ArgumentNotNull(address, nameof(address));
      return IsAssembly(Internal.Path.FromAddress(address));
    }

    IMount IFileSystemLoader.Mount(Address address, FileSystem fileSystem, string alias, MountContext context)
    {
      Contract.ArgumentNotNull(address, nameof(address));
      Contract.ArgumentNotNull(fileSystem, nameof(fileSystem));
      Contract.ArgumentNotNull(alias, nameof(alias));
      Contract.ArgumentNotNull(context, nameof(context));

      var path = Internal.Path.FromAddress(address);
      if (!IsAssembly(path))
        throw new FileSystemException(ExceptionType.UnknownFileSystem, $"The Address {address.Path} does not reference a valid subsystem.");

      // Unlike the identity check, this loads the assembly into the process so its manifest
      // resources can be read.
      return new Mount(fileSystem, Assembly.LoadFrom(path.Value), alias);
    }
  }
}
