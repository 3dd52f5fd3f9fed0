/*
 * Wraps a directory from another file system so its address is reported relative to a View, and
 * wraps every directory or file it returns the same way. Create, Delete and IsExisting are passed
 * straight to the wrapped directory; only addresses and returned entries are translated.
 */
using System.Collections.Generic;
using System.Linq;

namespace Lanrotor.Common.FileSystem.VirtualView
{
  internal struct Directory : IDirectory
  {
    private readonly View _view;
    private readonly Address _address;
    private readonly IDirectory _directory;

    public Directory(View view, IDirectory directory)
    {
      _view = view;
      _directory = directory;
      // Computed once here; Address and ToString return this cached value instead of asking the
      // view again.
      _address = view.RelativePathOf(directory.Address);
    }

    public override string ToString()
    {
      return "Directory " + $"({_address})";
    }

    #region Implementation of IDirectory

    IEnumerable<IDirectory> IDirectory.Directories
    {
      get
      {
        // Copied to a local because a lambda inside a struct cannot capture 'this', and the query
        // expression below builds one.
        var view = _view;
        // Lazy: the wrapped listing is enumerated and rewrapped each time the result is iterated.
        return from directory in _directory.Directories
               select (IDirectory)new Directory(view, directory);
      }
    }

    IEnumerable<IFile> IDirectory.Files
    {
      get
      {
        var view = _view;
        return from file in _directory.Files
               select (IFile)new File(view, file);
      }
    }

    void IDirectory.Create()
    {
      _directory.Create();
    }

    void IDirectory.Delete()
    {
      _directory.Delete();
    }

    IDirectory IDirectory.GetOrCreateDirectory(string name, GetOrCreateFlags flags)
    {
      IDirectory directory = _directory.GetOrCreateDirectory(name, flags);
      // A null from the wrapped directory is passed on as null rather than wrapped; Parent below
      // does the same.
      if (directory != null)
        return new Directory(_view, directory);
      return null;
    }

    IFile IDirectory.GetOrCreateFile(string name, GetOrCreateFlags flags)
    {
      IFile file = _directory.GetOrCreateFile(name, flags);
      if (file != null)
        return new File(_view, file);
      return null;
    }
    #endregion

    #region Implementation of IEntry

    bool IEntry.IsExisting => _directory.IsExisting;

    Address IEntry.Address => _address;

    IDirectory IEntry.Parent
    {
      get
      {
        if (_directory.Parent != null)
          return new Directory(_view, _directory.Parent);
        return null;
      }
    }

    TResult IEntry.Accept<TState, TResult>(IEntryVisitor<TState, TResult> visitor, TState state)
    {
      return visitor.Visit(this, state);
    }

    #endregion
  }
}
