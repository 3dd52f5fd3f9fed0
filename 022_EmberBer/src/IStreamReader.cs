using System.Linq;

namespace Ember.Ber
{
    /// <summary>
    /// Stream reader abstraction used for BER decoding
    /// </summary>
    public interface IStreamReader
    {
        /// <summary>
        /// Reads a single octet from the stream
        /// </summary>
        /// <returns>The read octet</returns>
        byte Read();
    }
}
