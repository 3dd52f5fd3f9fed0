using System;
using System.Security.Cryptography;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>Represents an asynchronous file receival.</summary>
    /// <remarks>In order to get the data in the completed file, a client must wait for the <see cref="TransferState.Completed"/> event.</remarks>
    public sealed class DownloadJob : TransferJob
    {
        // data stream
        private readonly System.IO.MemoryStream _stream;

        /// <summary>Initializes a new instance of the <see cref="DownloadJob"/> class.</summary>
        /// <param name="manager">The manager that manages this handle.</param>
        /// <param name="handle">The guid that uniquely identifies this download object.</param>
        /// <param name="address">The address to download the file from, including filename.</param>
        internal DownloadJob(FileTransferManager manager, Guid handle, Address address) : base(manager, handle, address)
        {
            _stream = new System.IO.MemoryStream();
        }

        /// <summary>
        /// Gets the MD5 hash of the stream content when finished download.
        /// </summary>
        public byte[] Hash { get; private set; }

        /// <summary>
        /// Gets the stream where data must be written to, use <see cref="FileTransferManager.TransferData"/> to
        /// write data.
        /// </summary>
        public override System.IO.Stream Stream
        {
            get 
            { 
                AssertNotDisposed();
                return _stream; 
            }
        }

        /// <summary>
        /// Writes the specified bytes to the stream
        /// </summary>
        /// <param name="buffer">The buffer to write.</param>
        /// <param name="offset">The starting offset.</param>
        /// <param name="count">The amount of bytes to write.</param>
        public void Write(byte[] buffer, int offset, int count)
        {
            // Avoid writing to disposed or aborted/completed job
            AssertNotDisposed();

            // Validate tthe input bounds: throws ArgumentNullException, ArgumentOutOfRangeException
            Contract.ArgumentWithinRange(buffer, offset, count);

            // Stream errors are rethrown as FileSystemException so callers handle one exception
            // type, keeping the original as inner exception.
            try
            {
                // Write data to memory
                _stream.Write(buffer, offset, count);
            }
            catch (ArgumentException ex)
            {
                throw new FileSystemException(ExceptionType.InvalidArgument, string.Format("{0} Write failed (Message = {1})", this, ex.Message), ex);
            }
            catch (NotSupportedException ex)
            {
                throw new FileSystemException(ExceptionType.OperationNotSupported, string.Format("{0} Write operation not supported (Message = {1})", this, ex.Message), ex);
            }
            catch (System.IO.IOException ex)
            {
                throw new FileSystemException(ExceptionType.OperationNotSupported, string.Format("{0} Write operation failed with an IOException (Message = {1})", this, ex.Message), ex);
            }
        }

        /// <summary>Aborts the transfer.</summary>
        protected override void OnAbort()
        {
            SetTransferState(TransferState.Aborted);
        }

        /// <summary>Completes the receival, writing to disk.</summary>
        protected override void OnComplete()
        {
            // Only argument and path-length errors are wrapped; other IO exceptions propagate and
            // the state is not set to Completed.
            try
            {
                // open stream for file write
                Address headTargetPath = new Address(Address.Directory);
                IDirectory directory = FileSystem;

                // create the directory hierarchy where missing
                foreach (var filePathElement in headTargetPath.Elements)
                {
                    // Walks the directory path element by element from the file system root,
                    // creating each missing level.
                    directory = directory.GetOrCreateDirectory(filePathElement);
                    if (directory == null)
                        break;

                    if (!directory.IsExisting)
                        directory.Create();
                }

                // A null here means some path element could not be resolved, so there is no
                // directory to place the file in.
                if (directory == null)
                    throw new FileSystemException(ExceptionType.FileOpenFailed, "Unable to resolve Address " + Address.Path);

                // then write the content to the file
                using (var stream = directory.GetOrCreateFile(Address.Name).OpenWrite(OpenWriteFlags.Create))
                {
                    // Compute MD5 hash to verify file later
                    using (var md5 = new MD5CryptoServiceProvider())
                    {
                        // GetBuffer returns the whole internal array, which can be longer than the
                        // data; only the first Position bytes are hashed and written. Position is
                        // used rather than Length, so reads or seeks on Stream would change what
                        // is saved.
                        var buffer = _stream.GetBuffer();
                        // The cast limits the data to int range, which a MemoryStream already
                        // enforces.
                        var byteCount = (int)_stream.Position;

                        // Compute hash from downloaded file
                        var fileHash = md5.ComputeHash(buffer, 0, byteCount);

                        // Write downloaded file to disk
                        stream.Write(buffer, 0, byteCount);

                        // Save computed hash
                        Hash = fileHash;
                    }
                }
            }
            catch (ArgumentException ex)
            {
                throw new FileSystemException(ExceptionType.FileOpenFailed, string.Format("{0} could not be flushed (Message = {1})", this, ex.Message), ex);
            }
            catch (System.IO.PathTooLongException ex)
            {
                throw new FileSystemException(ExceptionType.FileOpenFailed, string.Format("{0} could not be flushed (Message = {1})", this, ex.Message), ex);
            }

            // Success
            SetTransferState(TransferState.Completed);
        }

        /// <summary>Disposes implementation details.</summary>
        protected override void OnDispose()
        {
            _stream.Dispose();
        }

        /// <summary>Represents itself as a string.</summary>
        public override string ToString()
        {
            return string.Format("DownloadJob (Handle = {0}, Address = {1})", Handle, Address);
        }
    }
}
