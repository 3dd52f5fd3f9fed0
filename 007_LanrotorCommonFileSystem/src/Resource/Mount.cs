/*
 * Mounts a loaded assembly under an alias by wrapping a resource Directory whose address is just
 * the alias and whose parent is the file system. Unlike the physical mount, it sets up no change
 * watching.
 */
using System.Reflection;

namespace Lanrotor.Common.FileSystem.Resource
{
  internal sealed class Mount : Lanrotor.Common.FileSystem.Mount
  {
    private readonly string _alias;
    private readonly Directory _directory;

    public Mount(FileSystem fileSystem, Assembly assembly, string alias) : base(fileSystem)
    {
      _alias = alias;
      _directory = new Directory(fileSystem, assembly, new Address(alias));
    }

    protected override string Alias => _alias;

    protected override IDirectory Directory => _directory;
  }
}
