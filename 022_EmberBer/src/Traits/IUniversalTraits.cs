namespace Ember.Ber.Traits
{
    /// <summary>
    /// Universal traits abstraction to abstract away underlying implementation details and support
    /// generic container collection processing
    /// </summary>
    public interface IUniversalTraits<T>
    {
        /// <summary>
        /// Gets the underlying universal type trait decorated for
        /// </summary>
        UniversalType Type { get; }

        /// <summary>
        /// Gets the underlying type encoded length
        /// </summary>
        /// <param name="value">The value to count</param>
        /// <returns>Number of octets that will be necessary to encode the specified value</returns>
        int EncodedLength(T value);

        /// <summary>
        /// Encodes the specified value into the output stream
        /// </summary>
        /// <param name="output">The output stream</param>
        /// <param name="value">The value to encode</param>
        void Encode(IStreamWriter output, T value);

        /// <summary>
        /// Decodes the value from the input stream
        /// </summary>
        /// <param name="input">The input stream</param>
        /// <param name="encodedLength">The encoded length of the value in the stream in the number of octets</param>
        T Decode(IStreamReader input, int encodedLength);
    }
}
