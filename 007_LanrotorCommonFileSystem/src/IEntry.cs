namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Represents a directory or a file inside a virtual file system.
    /// </summary>
    public interface IEntry
    {
        /// <summary>Gets whether the entry exists in its storage.</summary>
        bool IsExisting { get; }

        /// <summary>Gets the virtual address of the entry.</summary>
        Address Address { get; }

        /// <summary>Gets the parent directory; null at the top of the tree.</summary>
        IDirectory Parent { get; }

        /// <summary>Calls the visitor overload matching the kind of the entry.</summary>
        TResult Accept<TState, TResult>(IEntryVisitor<TState, TResult> visitor, TState state);
    }
}
