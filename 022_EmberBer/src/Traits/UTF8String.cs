/*
 * Encodes strings as UTF-8 contents and decodes them by reading the bytes through Octets.Decode.
 */
namespace Ember.Ber.Traits
{
    /// <summary>
    /// BER UTF8String contents: the UTF-8 bytes of the string.
    /// </summary>
    public static class UTF8String
    {
        public static string Decode(IStreamReader input, int length)
        {
            // Negative lengths are rejected by Octets.Decode.
            return System.Text.Encoding.UTF8.GetString(Octets.Decode(input, length).AsArray);
        }

        public static void Encode(IStreamWriter output, string value)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(value);
            output.Append(bytes, 0, bytes.Length);
        }

        public static int EncodedLength(string value)
        {
            // Counts bytes rather than characters, so 'é' takes 2.
            return System.Text.Encoding.UTF8.GetByteCount(value);
        }
    }
}
