namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Detects and mounts one kind of storage.
    /// </summary>
    public interface IFileSystemLoader
    {
        /// <summary>Gets the unique name of the loader.</summary>
        string Name { get; }

        bool IsMountable(Address address);

        IMount Mount(Address address, FileSystem fileSystem, string alias, MountContext context);
    }
}
