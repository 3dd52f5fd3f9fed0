using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

namespace Lanrotor.Common.FileSystem.Extensions
{
    /// <summary>
    /// Helpers for opening and hashing files.
    /// </summary>
    public static class FileExtensions
    {
        /// <summary>How often an open is tried while the file is in use.</summary>
        internal const int MaxAttempts = 5;

        /// <summary>The pause between two attempts.</summary>
        internal static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Opens a stream, trying again while the file is in use by another thread or process; a
        /// missing file or directory is not retried. The last failure is raised as a
        /// <see cref="FileSystemException"/> of type FileOpenFailed.
        /// </summary>
        /// <param name="open">Opens the stream.</param>
        /// <param name="attempt">The zero-based number of this attempt.</param>
        /// <param name="operation">The name of the operation, for the message.</param>
        public static Stream TryOpenFile(Func<Stream> open, int attempt, string operation)
        {
            try
            {
                return open();
            }
            catch (IOException e) when (!(e is FileNotFoundException) && !(e is DirectoryNotFoundException))
            {
                if (attempt + 1 >= MaxAttempts)
                    throw new FileSystemException(ExceptionType.FileOpenFailed, $"{operation} failed after {attempt + 1} attempts (Message = {e.Message}).", e);

                Thread.Sleep(RetryDelay);
                return TryOpenFile(open, attempt + 1, operation);
            }
        }

        /// <summary>
        /// Computes the MD5 hash of the file content, or returns null when the file does not exist
        /// or cannot be read.
        /// </summary>
        public static byte[] GetHashOrDefault(this IFile file)
        {
            if (!file.IsExisting)
                return null;

            try
            {
                using (var stream = file.OpenRead())
                using (var md5 = MD5.Create())
                {
                    return md5.ComputeHash(stream);
                }
            }
            catch (IOException)
            {
                return null;
            }
            catch (FileSystemException)
            {
                return null;
            }
        }
    }
}
