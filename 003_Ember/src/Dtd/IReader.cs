namespace Ember.Dtd
{
    /// <summary>
    /// Reads a document from a data stream.
    /// </summary>
    public interface IReader
    {
        /// <summary>
        /// Parses one or more bytes from a data stream.
        /// </summary>
        void Parse(byte[] buffer, int offset, int length);

        /// <summary>
        /// Discards the current decoding attempt and the current root.
        /// </summary>
        void Discard();
    }
}
