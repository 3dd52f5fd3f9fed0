/*
 * Presents one embedded resource as a read-only file. Every read goes to the assembly's manifest
 * by the stored name. Delete and OpenWrite throw OperationNotSupported. The file acts as its own
 * data contract serializer through the shared XML helper.
 */
using System.IO;
using System.Reflection;
using Lanrotor.Common.FileSystem.Internal;

namespace Lanrotor.Common.FileSystem.Resource
{
  /// <summary>
  /// An embedded resource of an assembly, read-only.
  /// </summary>
  internal sealed class File : IFile
  {
    private readonly IDirectory _parent;
    private readonly Assembly _assembly;
    private readonly string _name;
    private readonly Address _address;

    public File(IDirectory parent, Assembly assembly, string name, Address address)
    {
      _parent = parent;
      _assembly = assembly;
      _name = name;
      _address = address;
    }

    #region IFile Implementation
    bool IFile.IsReadOnly => true;

    long? IFile.Size
    {
      get
      {
        // Opens a resource stream only to read its length, then disposes it; a missing resource
        // gives a null size rather than an exception.
        using (var stream = _assembly.GetManifestResourceStream(_name))
        {
          return stream?.Length;
        }
      }
    }

    void IFile.Delete()
    {
      throw new FileSystemException(ExceptionType.OperationNotSupported, "The resources of an assembly are read-only.");
    }

    Stream IFile.OpenRead()
    {
      var stream = _assembly.GetManifestResourceStream(_name);
      // GetManifestResourceStream returns null for an unknown name; that case is turned into
      // FileNotFound here.
      if (stream == null)
        throw new FileSystemException(ExceptionType.FileNotFound, $"The file {_name} could not be found.");
      return stream;
    }

    Stream IFile.OpenWrite(OpenWriteFlags flags)
    {
      throw new FileSystemException(ExceptionType.OperationNotSupported, "The resources of an assembly are read-only.");
    }
    #endregion

    #region IEntry Implementation
    bool IEntry.IsExisting => _assembly.GetManifestResourceInfo(_name) != null;

    Address IEntry.Address => _address;

    IDirectory IEntry.Parent => _parent;

    TResult IEntry.Accept<TState, TResult>(IEntryVisitor<TState, TResult> visitor, TState state)
    {
      return visitor.Visit(this, state);
    }
    #endregion

    #region IDataContractSerializer Implementation
    IDataContractSerializer IDataContractSerializerProvider.DataContractSerializer => this;

    void IDataContractSerializer.Serialize<T>(T contract)
    {
      // The helper writes through OpenWrite, which throws OperationNotSupported here, so storing a
      // contract into a resource fails.
      DefaultDataContractSerializer.Serialize<T>(this, contract);
    }

    T IDataContractSerializer.Deserialize<T>()
    {
      return DefaultDataContractSerializer.Deserialize<T>(this);
    }
    #endregion
  }
}
