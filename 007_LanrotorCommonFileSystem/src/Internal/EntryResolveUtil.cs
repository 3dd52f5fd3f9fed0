namespace Lanrotor.Common.FileSystem.Internal
{
    /// <summary>
    /// Walks an address element by element down from a root directory.
    /// </summary>
    internal static class EntryResolveUtil
    {
        /// <summary>
        /// A missing directory on the way raises a <see cref="FileSystemException"/> of type
        /// DirectoryDoesNotExist.
        /// </summary>
        public static IDirectory ResolveDirectory(IDirectory root, Address address, ResolveFlags flags)
        {
            var directory = root;
            foreach (var element in address.Elements)
            {
                directory = directory.GetOrCreateDirectory(element, GetOrCreateFlags.ThrowIfNonExistent);
            }
            return directory;
        }

        /// <summary>
        /// A missing file raises a <see cref="FileSystemException"/> of type FileNotFound.
        /// </summary>
        public static IFile ResolveFile(IDirectory root, Address address, ResolveFlags flags)
        {
            return ResolveDirectory(root, new Address(address.Directory), flags)
                .GetOrCreateFile(address.Name, GetOrCreateFlags.ThrowIfNonExistent);
        }
    }
}
