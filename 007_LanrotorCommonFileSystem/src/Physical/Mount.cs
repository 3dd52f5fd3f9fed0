namespace Lanrotor.Common.FileSystem.Physical
{
  /// <summary>
  /// A directory of the operating system mounted under an alias. When monitored, changes made by
  /// anyone are reported through the file system's FileSystemChanged event.
  /// </summary>
  internal sealed class Mount : Lanrotor.Common.FileSystem.Mount
  {
    private readonly string _alias;
    private readonly string _root;
    private readonly Directory _directory;
    private readonly FileSystemWatcher _watcher;

    public Mount(FileSystem fileSystem, Internal.Path path, string alias, bool monitor) : base(fileSystem)
    {
      _alias = alias;
      _root = path.Value;
      _directory = new Directory(fileSystem, _root, new Address(alias));

      if (monitor)
      {
        _watcher = new FileSystemWatcher(_root, true);
        _watcher.FileSystemChanged += Watcher_FileSystemChanged;
      }
    }

    protected override string Alias => _alias;

    protected override IDirectory Directory => _directory;

    protected override void Dispose(bool disposing)
    {
      if (disposing && _watcher != null)
      {
        _watcher.FileSystemChanged -= Watcher_FileSystemChanged;
        _watcher.Dispose();
      }
    }

    private Address ToAddress(string path)
    {
      return new Address(_alias + Address.Separator + System.IO.Path.GetRelativePath(_root, path));
    }

    private void Watcher_FileSystemChanged(object sender, FileSystemWatcher.FileSystemChangedEventArgs e)
    {
      // The watcher passes an empty string as the old path of changes other than renames.
      var before = string.IsNullOrEmpty(e.PathBeforeRename) ? null : ToAddress(e.PathBeforeRename);
      Raise(e.Type, ToAddress(e.Path), before, e.IsFile);
    }
  }
}
