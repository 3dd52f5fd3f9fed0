using System.Runtime.Serialization;


namespace Lanrotor.Common.Io
{
    /// <summary>
    /// A stream statistics.
    /// </summary>
    [DataContract]
    public sealed class StreamStatistics
    {
        /// <summary>
        /// Gets the bytes that are written within connection.
        /// </summary>
        [DataMember]
        public long BytesWritten { get; internal set; }

        /// <summary>
        /// Gets the bytes that are received within connection.
        /// </summary>
        [DataMember]
        public long BytesReceived { get; internal set; }

        /// <summary>
        /// Gets the number of writes made regardless of the number of bytes that have written.
        /// </summary>
        [DataMember]
        public long WriteCount { get; internal set; }

        /// <summary>
        /// Gets the number of receptions made regardless of the number of bytes that have received.
        /// </summary>
        [DataMember]
        public long ReceiveCount { get; internal set; }

        /// <summary>
        /// Gets the number of pending write calls.
        /// </summary>
        [DataMember]
        public long PendingWriteCount { get; internal set; }

        /// <summary>
        /// Gets the number of pending receive calls.
        /// </summary>
        [DataMember]
        public long PendingReceiveCount { get; internal set; }
    }
}
