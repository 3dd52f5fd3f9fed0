/*
 * Converts relative object identifiers to and from BER contents, with one base-128 subidentifier
 * per arc.
 */
using System.Collections.Generic;

namespace Ember.Ber.Traits
{
    /// <summary>
    /// BER RELATIVE-OID contents: one base-128 subidentifier per arc.
    /// </summary>
    public static class RelativeObjectIdentifier
    {
        public static Ber.RelativeObjectIdentifier Decode(IStreamReader input, int length)
        {
            var items = new List<int>();
            // Subidentifier.Decode lowers length by one for each octet it reads and throws if the
            // contents end inside a number, so the loop stops exactly at the end of the contents.
            // A zero length yields no arcs.
            while(length > 0)
            {
                items.Add(Subidentifier.Decode(input, ref length));
            }

            return new Ber.RelativeObjectIdentifier(items.ToArray());
        }

        public static void Encode(IStreamWriter output, Ber.RelativeObjectIdentifier value)
        {
            foreach(var item in value.AsArray)
            {
                Subidentifier.Encode(output, item);
            }
        }

        public static int EncodedLength(Ber.RelativeObjectIdentifier value)
        {
            var length = 0;
            foreach(var item in value.AsArray)
            {
                // Sums the size of each arc so that the total agrees with Encode.
                length += Subidentifier.EncodedLength(item);
            }

            return length;
        }
    }
}
