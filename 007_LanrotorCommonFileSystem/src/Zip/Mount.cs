/*
 * Mounts a zip archive under an alias, with an Archive opened without a password and a root
 * Directory at the empty archive address. Archive events become file-system change notifications
 * whose addresses start with the alias: new files are reported as Created, rewritten ones as
 * Modified.
 */
namespace Lanrotor.Common.FileSystem.Zip
{
  internal sealed class Mount : Lanrotor.Common.FileSystem.Mount
  {
    private readonly string _alias;
    private readonly Archive _archive;
    private readonly Directory _directory;

    public Mount(FileSystem fileSystem, Internal.Path path, string alias) : base(fileSystem)
    {
      _alias = alias;
      _archive = new Archive(path, string.Empty);

      _archive.DirectoryCreated += Archive_DirectoryCreated;
      _archive.FileChanged += Archive_FileChanged;

      // The root is marked as existing, and its parent is the file system itself.
      _directory = new Directory(fileSystem, _archive, new ArchiveAddress(string.Empty), new Address(alias), true);
    }

    protected override string Alias => _alias;

    protected override IDirectory Directory => _directory;

    private void Archive_FileChanged(object sender, Archive.FileChangedEventArgs e)
    {
      if (e.IsNewFile)
        Raise(FileSystemChangeType.Created, e.Address.ToAddress(_alias), true);
      else
        Raise(FileSystemChangeType.Modified, e.Address.ToAddress(_alias), true);
    }

    private void Archive_DirectoryCreated(object sender, Archive.DirectoryCreatedEventArgs e)
    {
      Raise(FileSystemChangeType.Created, e.Address.ToAddress(_alias), false);
    }
  }
}
