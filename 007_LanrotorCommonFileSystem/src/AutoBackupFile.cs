using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.FileSystem.Extensions;
using Lanrotor.Common.FileSystem.Internal;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Represents an utility for creating automatic file backups.
    /// </summary>
    public sealed class AutoBackupFile
    {
        /// <summary>Represents the result to a secure file write.</summary>
        public enum Result {
            Commit,
            Abort
        }

        /// <summary>Represents the file extension for backup file.</summary>
        private const string BackupSuffix = "backup";

        /// <summary>Holds the file to maintain backups for.</summary>
        private readonly IFile _head;

        /// <summary>Holds the directory in which the original and all associtated backup files are located.</summary>
        private readonly IDirectory _directory;

        /// <summary>Holds the cached hash for the _head file.</summary>
        private byte[] _hash;

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoBackupFile"/> class.
        /// </summary>
        /// <param name="head">The original file in the same directory that will be backed up.</param>
        /// <param name="maxBackupFileCount">The maximum amount of backup files to keep.</param>
        public AutoBackupFile(IFile head, int maxBackupFileCount)
        {
            Contract.ArgumentNotNull(head, "head");
            // Zero would make housekeeping delete every backup, including the one just created.
            Contract.Argument(maxBackupFileCount > 0, "maxBackupFileCount", "maxBackupFileCount must be greater than zero.");

            _head = head;
            _directory = head.Parent;

            MaxBackupFileCount = maxBackupFileCount;
        }

        /// <summary>Creates a backup of the file and discards outdated ones.</summary>
        public void Create()
        {
            CreateBackupFile(_head);
            DeleteOutdatedBackupFiles();
        }

        /// <summary>Gets the max amount of backups kept.</summary>
        public int MaxBackupFileCount { get; private set; }

        /// <summary>
        /// all backups sorted by dates (newest first)
        /// </summary>
        public IEnumerable<IFile> History
        {
            get { return GetLocalBackupFilesSortedByDate(); }
        }

        /// <summary>Gets the hash for the original *head* file.</summary>
        public byte[] HeadHash
        {
            // Computed lazily and cached; every path that changes the head file must call
            // DiscardHash() or a stale hash is returned.
            get { return _hash ?? (_hash = _head.GetHashOrDefault()); }
        }

        /// <summary>
        /// Writes content to the file first saving a backup, then committing the changes.
        /// If the callback expression aborts, no changes are saved.
        /// </summary>
        public void WriteSecure(Func<System.IO.Stream, Result> write)
        {
            Contract.ArgumentNotNull(write, "write");

            // tmp memory stream to create backup from
            using (var tmp = new NonDisposableMemoryStream())
            {
                // copy data to memory
                if (write(tmp) != Result.Commit)
                    return;

                // create file backup
                CreateBackupFile(_head);

                // overwrite original with updated data, implicitly delete if exists
                using (var stream = _head.OpenWrite(OpenWriteFlags.Create))
                {
                    // The caller's write leaves the position at the end; rewinding is needed or
                    // nothing would be copied.
                    tmp.Position = 0;
                    tmp.CopyTo(stream);
                }

                // housekeep backup files
                DeleteOutdatedBackupFiles();

                // hash has changed, discard value
                DiscardHash();
            }
        }

        /// <summary>
        /// Restores the original file from the newest backup file.
        /// </summary>
        public bool Restore()
        {
            // With no backups FirstOrDefault yields null and the fallback false is returned
            // instead of calling Restore(null).
            return GetLocalBackupFilesSortedByDate()
                .FirstOrDefault()
                .Try(backup => Restore(backup), false);
        }

        /// <summary>
        /// Restores the original file from a specified backup file.
        /// </summary>
        /// <param name="backup">The specific backup to restore from</param>
        public bool Restore(IFile backup)
        {
            Contract.ArgumentNotNull(backup, BackupSuffix);

            // check if this is actually a backup of this filen
            if (!IsBackupFile(_head.Address.Name, backup))
                return false;

            // first copy current file to *.corrupt file
            var corrupt = _directory.GetOrCreateFile(string.Format("{0}.corrupt", _head.Address.Name));
            // The current head is kept as "{name}.corrupt" before being overwritten, so a failed
            // restore still leaves the prior contents; each restore replaces the previous .corrupt
            // copy.
            FileOperation.Copy(_head, corrupt);

            // copy over backup
            FileOperation.Copy(backup, _head);

            // hash has changed, discard value
            DiscardHash();

            return true;
        }

        /// <summary>Force re-calculation of head file hash</summary>
        private void DiscardHash()
        {
            _hash = null;
        }

        /// <summary>Housekeeping of backup files.</summary>
        private void DeleteOutdatedBackupFiles()
        {
            // Newest first, so skipping MaxBackupFileCount keeps the N most recent; with 3 kept
            // and 5 present, the two oldest are deleted.
            GetLocalBackupFilesSortedByDate()
                .Skip(MaxBackupFileCount)
                .ForEach(file => file.Delete());
        }

        /// <summary>Copies file to backup file, creates if not existing.</summary>
        private void CreateBackupFile(IFile original)
        {
            // A missing head, as on the first write, yields no backup rather than an exception
            // from Copy.
            if (!original.IsExisting)
                return;

            var backupName = GetFilenameForBackupFile(original.Address.Name);
            FileOperation.Copy(original, _directory.GetOrCreateFile(backupName));
        }

        /// <summary>
        /// Gets all backupfiles, ordered by the most recent one first.
        /// </summary>
        private IFile[] GetLocalBackupFilesSortedByDate()
        {
            var originalFilename = _head.Address.Name;

            return _directory.Files
                .Where(@file => IsBackupFile(originalFilename, @file))
                .Where(@file => @file.IsExisting)
                .OrderByDescending(@file => ParseDateTimeFromBackupFile(@file))
                .ToArray();
        }

        /// <summary>Gets the filename for a backup file.</summary>
        private static string GetFilenameForBackupFile(string originalFilename)
        {
            // The "s" format gives a sortable local time like 2013-10-15T14:29:12; colons become
            // underscores because they are not allowed in file names. Two backups made within the
            // same second share one name, so the later copy overwrites the earlier.
            return string.Format("{0}.{1}.{2}", originalFilename, BackupSuffix, DateTime.Now.ToString("s"))
                .Replace(':', '_'); //:ArgumentException The path contains invalid characters
        }

        /// <summary>Computes whether or not a specific file is a backup file.</summary>
        private static bool IsBackupFile(string originalFilename, IFile @file)
        {
            var filename = @file.Address.Name;

            // backup is sequence of:
            // {original}       myfile.txt
            // {.}              .
            // {backup}         backup
            // {.}              .
            // {DateTimeStamp} 2013-10-15T14_29_12
            var backupName = originalFilename + ".backup.";

            // Matching ignores case and only checks the prefix, so any file starting with
            // "{original}.backup." counts as a backup even without a valid stamp.
            return filename.StartsWith(backupName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Computes the DateTime from a specific backup file</summary>
        private static DateTime ParseDateTimeFromBackupFile(IFile @file)
        {
            // The stamp follows the last dot, so an original name with dots such as a.b.txt still
            // parses. Underscores are turned back into colons before parsing, reversing the naming
            // step.
            var indexOfSeperator = @file.Address.Name.LastIndexOf('.');
            if (indexOfSeperator > -1)
            {
                DateTime dt;
                if (DateTime.TryParse(@file.Address.Name.Substring(indexOfSeperator + 1).Replace('_', ':'), out dt))
                    return dt;
            }
            // A name whose stamp cannot be parsed sorts as the newest backup, so it is kept by
            // housekeeping and picked first by Restore().
            return DateTime.MaxValue;
        }
    }
}
