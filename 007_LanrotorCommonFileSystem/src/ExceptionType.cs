/*
 * Kinds a FileSystemException carries; TryOpenFile raises FileOpenFailed once its last attempt
 * fails.
 */
namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Represents the kind of a <see cref="FileSystemException"/>.
    /// </summary>
    public enum ExceptionType
    {
        UnknownFileSystem,
        DirectoryAlreadyExists,
        CreateDirectoryFailed,
        FileSystemLoaderWithSameNameAlreadyExists,
        InvalidOperationException,
        DirectoryDoesNotExist,
        /// <summary>
        /// TryOpenFile does not map a missing file to this; FileNotFoundException passes through
        /// unchanged.
        /// </summary>
        FileNotFound,
        FileOpenFailed,
        DeleteFailed,
        InvalidArgument,
        OperationNotSupported
    }
}
