namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Represents a visitor of file system entries, see <see cref="IEntry.Accept{TState,TResult}"/>.
    /// </summary>
    public interface IEntryVisitor<TState, TResult>
    {
        TResult Visit(IDirectory directory, TState state);

        TResult Visit(IFile file, TState state);
    }
}
