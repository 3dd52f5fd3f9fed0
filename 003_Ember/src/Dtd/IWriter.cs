namespace Ember.Dtd
{
    /// <summary>
    /// Writes a document to an encoder.
    /// </summary>
    /// <typeparam name="T">The root type.</typeparam>
    public interface IWriter<T>
    {
        /// <summary>
        /// Encodes the specified root.
        /// </summary>
        void Encode(T root);

        /// <summary>
        /// Discards any data previously written.
        /// </summary>
        void Discard();
    }
}
