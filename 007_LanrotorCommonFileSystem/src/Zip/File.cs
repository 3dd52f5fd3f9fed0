/*
 * Represents one file stored inside a zip archive and answers every file operation by asking the
 * shared Archive about this entry's ArchiveAddress. Nothing is cached, so existence, size and
 * contents always reflect the archive's current state. Opening goes through
 * FileExtensions.TryOpenFile, and serialization passes this file to DefaultDataContractSerializer.
 */
using System.IO;
using Ionic.Zip;
using Lanrotor.Common.FileSystem.Extensions;
using Lanrotor.Common.FileSystem.Internal;

namespace Lanrotor.Common.FileSystem.Zip
{
	internal sealed class File : Entry, IFile
	{
		public File(IDirectory parent, Archive archive, ArchiveAddress archiveAddress, Address address)
			: base(parent, archive, archiveAddress, address)
		{ }


		protected override bool IsExisting
		{
			// Checked against the archive on every read, so a delete made through any handle shows
			// up here at once.
			get { return Archive.FileExists(ArchiveAddress); }
		}
        
        protected override TResult Visit<TState, TResult>(IEntryVisitor<TState, TResult> visitor, TState state)
		{
			return visitor.Visit(this, state);
		}


        bool IFile.IsReadOnly
        {
            get { return false; }
        }

        long? IFile.Size
        {
            // Reports the uncompressed length, not the space taken in the archive.
            get { return Archive.GetUncompressedSize(ArchiveAddress); }
        }

        void IFile.Delete()
        {
            // Deleting a missing entry does nothing; a ZipException from the archive becomes a
            // FileSystemException of type DeleteFailed naming the file.
            if (IsExisting)
            {
                try { Archive.Delete(ArchiveAddress); }
                catch (ZipException e) { throw new FileSystemException(ExceptionType.DeleteFailed, string.Format("Failed to delete File {0}.", Address.Name), e); }
            }
        }
        
        Stream IFile.OpenRead()
        {
            return FileExtensions.TryOpenFile(
                () => Archive.OpenRead(ArchiveAddress),
                0,
                "OpenRead");
        }

        Stream IFile.OpenWrite(OpenWriteFlags flags)
        {
            return FileExtensions.TryOpenFile(
                () => Archive.OpenWrite(ArchiveAddress),
                0,
                "OpenWrite");
        }


		IDataContractSerializer IDataContractSerializerProvider.DataContractSerializer
		{
			// The file acts as its own serializer, so callers read and write contracts through
			// this same entry.
			get { return this; }
		}

		void IDataContractSerializer.Serialize<T>(T contract)
		{
			DefaultDataContractSerializer.Serialize<T>(this, contract);
		}

		T IDataContractSerializer.Deserialize<T>()
		{
			return DefaultDataContractSerializer.Deserialize<T>(this);
		}
	}
}
