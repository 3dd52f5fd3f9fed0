namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Resolves addresses into entries.
    /// </summary>
    public interface IEntryResolver
    {
        IDirectory ResolveDirectory(Address address, ResolveFlags flags);

        IFile ResolveFile(Address address, ResolveFlags flags);
    }
}
