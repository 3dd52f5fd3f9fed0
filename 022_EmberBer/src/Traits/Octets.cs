/*
 * Copies OCTET STRING contents byte by byte between a stream and Ber.Octets values.
 */
namespace Ember.Ber.Traits
{
    /// <summary>
    /// BER OCTET STRING contents: the bytes as they are.
    /// </summary>
    public static class Octets
    {
        public static Ber.Octets Decode(IStreamReader input, int length)
        {
            // A zero length gives an empty value; a negative one is rejected before anything is
            // allocated.
            if(length < 0)
                throw new DecodingException($"Invalid octet string length {length}.");

            var items = new byte[length];
            for(var i = 0; i < length; ++i)
            {
                items[i] = input.Read();
            }

            return new Ber.Octets(items);
        }

        public static void Encode(IStreamWriter output, Ber.Octets value)
        {
            // Only the first Count bytes of the array are written, matching EncodedLength.
            output.Append(value.AsArray, 0, value.Count);
        }

        public static int EncodedLength(Ber.Octets value)
        {
            return value.Count;
        }
    }
}
