using System;
using System.IO;
using System.Threading;
using Ionic.Zip;

namespace Lanrotor.Common.FileSystem.Extensions
{
    /// <summary>
    /// Helpers for opening and saving zip files that may be in use by another thread or process.
    /// </summary>
    internal static class ArchiveExtension
    {
        /// <summary>
        /// Opens a zip file, trying again while it is in use; returns null when every attempt
        /// failed. Other errors, such as a ZipException, reach the caller.
        /// </summary>
        public static ZipFile TryOpenZipFile(Func<ZipFile> open, int attempt, string operation)
        {
            try
            {
                return open();
            }
            catch (IOException)
            {
                if (attempt + 1 >= FileExtensions.MaxAttempts)
                    return null;

                Thread.Sleep(FileExtensions.RetryDelay);
                return TryOpenZipFile(open, attempt + 1, operation);
            }
        }

        /// <summary>
        /// Saves a zip file; returns whether the save succeeded. A failed save is not tried again:
        /// ZipFile.Save marks the archive saved before it moves the file into place, so a second
        /// call writes nothing and returns as if it had succeeded.
        /// </summary>
        public static bool TrySaveZipFile(Action save, int attempt, string operation)
        {
            try
            {
                save();
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
