using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Represents an <b>UploadJob</b> instance, which represents a single instance of an upload.
    /// This class cannot be inherited.
    /// </summary>
    /// <remarks>
    /// This class should be used when a new file should be persisted into a <see cref="FileSystem"/>
    /// instance. Do not mix-and-match these jobs with a different <see cref="FileSystem"/> other
    /// than the <see cref="FileSystem"/> instance from which the job was created.
    /// <para/>
    /// The call to <see cref="FileTransferManager.StageUpload"/> creates an <b>UploadJob</b> instance,
    /// which is safe for use immediately after calling.
    /// </remarks>
    /// <example>
    /// <code lang="cs">
    /// using System;
    /// using Lanrotor.Common.FileSystem;
    ///
    /// namespace Lanrotor.Common.FileSystem.Samples
    /// {
    ///     public sealed class Program
    ///     {
    ///         static void Main()
    ///         {
    ///             // Lanrotor.Common will need to be manually loaded since we are not using MEF.
    ///             var manager = new FileSystemManager();
    ///             manager.Mount(@"c:\temp");
    ///             var fs = manager.ActiveFileSystems[0];
    ///
    ///             // Create our job that allow us to stage the file for uplaoding...
    ///             var args = new FileCreateArgs(new Address("Text.txt"))
    ///             {
    ///                 Content = "Hello, World!",
    ///                 Overwrite = true
    ///             };
    ///
    ///             var job = fs.TransferManager.StageUpload(args);
    ///
    ///             // ... write the file...
    ///             while(!job.IsTransferComplete)
    ///             {
    ///                 // Buffer logic omitted (example only).
    ///                 job.Read(buffer);
    ///                 fs.WriteFile(job.Destination, buffer);
    ///             }
    ///
    ///             // This needs to be a closure operation (no discarding).
    ///             job.Complete();
    ///         }
    ///     }
    /// }
    /// </code>
    /// </example>
    public sealed class UploadJob : TransferJob
    {
        /// <summary>
        /// Holds a full in-memory copy of the source file. Reads and the Stream property both work
        /// on this copy rather than on the file system. The job owns the stream, and OnDispose
        /// releases it.
        /// </summary>
        private readonly MemoryStream _stream;

        /// <summary>
        /// The base constructor runs first, so FileSystem and Address are available here. Any
        /// failure while opening or copying the source is rethrown as a FileSystemException.
        /// </summary>
        internal UploadJob([NotNull] FileTransferManager manager, Guid handle, [NotNull] Address address)
            : base(manager, handle, address)
        {
            _stream = new MemoryStream();
            try
            {
                // Create a stream that can be "uploaded". Initialize
                // the position to the beginning of the stream.
                using(var mgdStm = ScopeGuard.Create(_stream))
                {
                    // Resolves the entry at Address with no extra flags and opens it for reading.
                    // The whole file is copied, so memory use grows with the file size.
                    using(var stream = FileSystem.ResolveFile(Address, ResolveFlags.None).OpenRead())
                    {
                        // Perform a prefetch to write the memory stream.
                        stream.CopyTo(_stream);
                        // The copy leaves the position at the end of the stream. It is rewound so
                        // that the first Read starts at byte 0 and IsTransferComplete starts out
                        // false, unless the file is empty.
                        _stream.Seek(0, SeekOrigin.Begin);
                        _stream.Position = 0;
                    }
                    // Dismissing the guard keeps _stream alive only after the copy succeeded. If
                    // any earlier step throws, the guard disposes the stream before the exception
                    // is translated below.
                    mgdStm.Dismiss();
                }
            }
            catch(ArgumentException e)
            {
                // Argument errors from resolving or opening the file are reported as
                // InvalidArgument, with the original exception kept as the inner exception.
                throw new FileSystemException(
                    ExceptionType.InvalidArgument,
                    "{0} failed to create (Message = {1})".AsFormat(this, e.Message),
                    e);
            }
            catch(PathTooLongException e)
            {
                throw new FileSystemException(
                    ExceptionType.InvalidArgument,
                    "{0} failed with a PathTooLongException (Message = {1})".AsFormat(this, e.Message),
                    e);
            }
            catch(NotSupportedException e)
            {
                throw new FileSystemException(
                    ExceptionType.OperationNotSupported,
                    "{0} failed (Message = {1})".AsFormat(this, e.Message),
                    e);
            }
            catch(IOException e)
            {
                // IOException is caught last because PathTooLongException derives from it. Placing
                // this catch earlier would absorb that case and change its reported type.
                throw new FileSystemException(
                    ExceptionType.OperationNotSupported,
                    "{0} failed with an IOException (Message = {1})".AsFormat(this, e.Message),
                    e);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="UploadJob"/> instance's transfer is complete.
        /// </summary>
        /// <value>
        /// <c>true</c> if this <see cref="UploadJob"/> instance's transfer is complete; otherwise, <c>false</c>.
        /// </value>
        public bool IsTransferComplete
        {
            get
            {
                // True once every buffered byte has been read. For an empty source, Length is 0,
                // so this is true immediately after construction.
                return _stream.Position >= _stream.Length;
            }
        }

        /// <summary>
        /// Attempts to read data into the specified buffer.
        /// </summary>
        /// <param name="buffer">
        /// The buffer to read the data into. Cannot be <c>null</c>.
        /// </param>
        /// <param name="offset">
        /// The zero-based byte offset in the <paramref name="buffer"/> at which to begin storing the
        /// data read from the current stream. The range of values should be within the range [0, buffer.Length).
        /// </param>
        /// <param name="count">
        /// The number of bytes to attempt to read. The range of values should be within the range
        /// [0, buffer.Length - offset).
        /// </param>
        /// <returns>
        /// The number of bytes that was read into the buffer. If no bytes were available to read,
        /// returns 0 or near that value.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Contract does this by the ArgumentNotNull() call.")]
        public int Read(byte[] buffer, int offset, int count)
        {
            Contract.ArgumentNotNull(buffer, "buffer");
            // Bounds are checked before the disposed check, so bad arguments are reported even on
            // a disposed job.
            Contract.ArgumentWithinRange(buffer, offset, count);

            AssertNotDisposed();
            try
            {
                // Returns fewer bytes than count near the end of the buffer, and returns 0 once
                // the position reaches the length.
                return _stream.Read(buffer, offset, count);
            }
            catch(ArgumentException e)
            {
                throw new FileSystemException(
                    ExceptionType.InvalidArgument,
                    "{0} Read failed (Message = {1})".AsFormat(this, e.Message),
                    e);
            }
        }

        /// <summary>
        /// Gets the <see cref="Stream "/> instance that can be used to write <b>from</b>.
        /// </summary>
        /// <value>
        /// The <see cref="Stream "/> instance that can be used to write <b>from</b>.
        /// </value>
        public override Stream Stream
        {
            [DebuggerStepThrough]
            get
            {
                // Hands out the shared buffer itself, so reading through this stream advances the
                // same position that Read and IsTransferComplete use.
                AssertNotDisposed();
                return _stream;
            }
        }

        /// <summary>
        /// Called when the <see cref="TransferJob"/> instance is aborted, and is used to clean up any
        /// file system specific resources.
        /// </summary>
        /// <remarks>
        /// The <see cref="FileSystem"/> instance that created this <see cref="TransferJob"/> instance may
        /// need to simply dispose the instance (connection resources for example).
        /// The <see cref="TransferJob"/> instance will still hold the transfer stream if needed, and
        /// will not be referenced from this call anymore after the return of this method.
        /// </remarks>
        protected override void OnAbort()
        {
            // Aborting only records the state change. The buffer stays alive until the job is
            // disposed.
            SetTransferState(TransferState.Aborted);
        }

        /// <summary>
        /// Called when the file operation is complete, and is used to clean up any file system specific
        /// resources.
        /// </summary>
        /// <remarks>
        /// Closure functionality includes, for example, closing the stream and disposing the resource for
        /// a web consumption vs. the call to <see cref="OnAbort()"/> that may simply dispose the resource.
        /// </remarks>
        protected override void OnComplete()
        {
            SetTransferState(TransferState.Completed);
        }

        /// <summary>
        /// Called when the <see cref="UploadJob"/> instance is disposed.
        /// </summary>
        protected override void OnDispose()
        {
            // Releasing the buffer here means later calls to Read or Stream fail through
            // AssertNotDisposed.
            _stream.Dispose();
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents the current <see cref="Object"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="String"/> that represents the current <see cref="Object"/>.
        /// </returns>
        public override string ToString()
        {
            return "UploadJob (Handle = {0}, Address = {1})".AsFormat(Handle, Address);
        }
    }
}
