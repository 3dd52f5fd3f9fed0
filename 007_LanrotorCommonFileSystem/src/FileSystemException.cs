namespace Lanrotor.Common.FileSystem
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an exception which occurres relating to a file system operation.
    /// </summary>
    [Serializable]
    public sealed class FileSystemException : Exception
    {
        /// <summary>
        /// Internal, so only this library raises it. The type lets callers branch on the kind of
        /// failure without parsing the message.
        /// </summary>
        internal FileSystemException(ExceptionType type, string message, Exception innerException = null)
            : base(message, innerException)
        {
            // Assigned once here; the private setter keeps it fixed afterwards.
            ExceptionType = type;
        }

        /// <summary>
        /// Represents the exception type.
        /// </summary>
        public ExceptionType ExceptionType { get; private set; }

        #region Serialization

        /// <summary>
        /// Populates a SerializationInfo with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The SerializationInfo to populate with data.</param>
        /// <param name="context">The destination (see StreamingContext) for this serialization.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }

        #endregion // Serialization
    }
}
