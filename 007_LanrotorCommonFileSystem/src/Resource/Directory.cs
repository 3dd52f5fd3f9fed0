/*
 * Exposes an assembly's embedded resources as the flat, read-only root of a resource mount. Each
 * manifest resource name becomes one file directly below the root, and lookups go to the
 * assembly's manifest. Every attempt to change the directory throws OperationNotSupported.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Lanrotor.Common.FileSystem.Resource
{
  /// <summary>
  /// The root of a resource mount: every embedded resource of the assembly is a file in it, named
  /// by its manifest resource name; there are no subdirectories and nothing can be changed.
  /// </summary>
  internal sealed class Directory : IDirectory
  {
    private readonly IDirectory _parent;
    private readonly Assembly _assembly;
    private readonly Address _address;

    public Directory(IDirectory parent, Assembly assembly, Address address)
    {
      _parent = parent;
      _assembly = assembly;
      _address = address;
    }

    #region IDirectory Implementation
    IEnumerable<IDirectory> IDirectory.Directories => Enumerable.Empty<IDirectory>();

    IEnumerable<IFile> IDirectory.Files
    {
      get
      {
        // Each read lists the manifest again and takes a snapshot of it with ToArray.
        return _assembly.GetManifestResourceNames()
          .Select(name => (IFile)new File(this, _assembly, name, new Address(_address, name)))
          .ToArray();
      }
    }

    void IDirectory.Create()
    {
      throw new FileSystemException(ExceptionType.OperationNotSupported, "The resources of an assembly are read-only.");
    }

    void IDirectory.Delete()
    {
      throw new FileSystemException(ExceptionType.OperationNotSupported, "The resources of an assembly are read-only.");
    }

    IDirectory IDirectory.GetOrCreateDirectory(string name, GetOrCreateFlags flags)
    {
      // No subdirectory ever exists here. NullIfNonExistent yields null, and every other flag
      // combination, including none, throws DirectoryDoesNotExist, unlike the physical directory.
      if ((flags & GetOrCreateFlags.NullIfNonExistent) != 0)
        return null;
      throw new FileSystemException(ExceptionType.DirectoryDoesNotExist, $"The Directory {name} does not exist.");
    }

    IFile IDirectory.GetOrCreateFile(string name, GetOrCreateFlags flags)
    {
      // The name is matched against the manifest exactly as given. With neither flag, a File for a
      // missing name is still returned; its IsExisting is false and its OpenRead throws
      // FileNotFound.
      if (_assembly.GetManifestResourceInfo(name) == null)
      {
        if ((flags & GetOrCreateFlags.ThrowIfNonExistent) != 0)
          throw new FileSystemException(ExceptionType.FileNotFound, $"The File {name} does not exist.");
        else if ((flags & GetOrCreateFlags.NullIfNonExistent) != 0)
          return null;
      }
      return new File(this, _assembly, name, new Address(_address, name));
    }
    #endregion

    #region IEntry Implementation
    /// <summary>
    /// Always true: the root stands for the loaded assembly itself, not for a stored directory.
    /// </summary>
    bool IEntry.IsExisting => true;

    Address IEntry.Address => _address;

    IDirectory IEntry.Parent => _parent;

    TResult IEntry.Accept<TState, TResult>(IEntryVisitor<TState, TResult> visitor, TState state)
    {
      return visitor.Visit(this, state);
    }
    #endregion
  }
}
