namespace Ember.Ber
{
    /// <summary>
    /// Stream writer stream abstraction to be used for BER encoding
    /// </summary>
    public interface IStreamWriter
    {
        /// <summary>
        /// Gets the octets count written
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Reserves the stream capacity in the number of octets requested
        /// </summary>
        /// <param name="length">Number of octets to reserve</param>
        void Reserve(int length);

        /// <summary>
        /// Writes one single octet to the stream
        /// </summary>
        /// <param name="input">The octet to be written into the stream</param>
        void Append(byte input);

        /// <summary>
        /// Writes an aligned set of octets to the stream
        /// </summary>
        /// <param name="input">Octet source</param>
        /// <param name="offset">Source offset</param>
        /// <param name="length">Octets count</param>
        void Append(byte[] input, int offset, int length);
    }
}
