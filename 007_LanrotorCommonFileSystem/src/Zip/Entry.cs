/*
 * Base for zip directories and files. It holds the parent, the archive, the archive address and
 * the file-system Address, and routes the explicit IEntry members to protected ones. Subclasses
 * supply existence and visitor dispatch, so each one calls the matching Visit overload.
 */
namespace Lanrotor.Common.FileSystem.Zip
{
  internal abstract class Entry : IEntry
  {
    /// <summary>
    /// Static, so a single lock is shared by every zip entry in the process, across all archives.
    /// </summary>
    private static readonly object s_sync = new object();

    private readonly IDirectory _parent;
    private readonly Address _address;

    protected Entry(IDirectory parent, Archive archive, ArchiveAddress archiveAddress, Address address)
    {
      _parent = parent;
      _address = address;
      Archive = archive;
      ArchiveAddress = archiveAddress;
    }

    #region Properties
    public ArchiveAddress ArchiveAddress { get; }

    protected Archive Archive { get; }

    protected object SyncRoot => s_sync;

    public Address Address => _address;

    protected abstract bool IsExisting { get; }
    #endregion

    #region Protected Methods

    protected abstract TResult Visit<TState, TResult>(IEntryVisitor<TState, TResult> visitor, TState state);
    #endregion

    #region IEntry Implementation
    bool IEntry.IsExisting => IsExisting;

    Address IEntry.Address => _address;

    IDirectory IEntry.Parent => _parent;

    TResult IEntry.Accept<TState, TResult>(IEntryVisitor<TState, TResult> visitor, TState state)
    {
      return Visit(visitor, state);
    }
    #endregion
  }
}
