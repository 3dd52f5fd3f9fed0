/*
 * Converts object identifier arcs to and from BER contents. The first two arcs are merged into one
 * subidentifier, and the rest are written through Subidentifier.
 */
using System.Collections.Generic;

namespace Ember.Ber.Traits
{
    /// <summary>
    /// BER OBJECT IDENTIFIER contents: the first two arcs X.Y share one subidentifier 40 * X + Y,
    /// the other arcs follow as base-128 subidentifiers.
    /// </summary>
    public static class ObjectIdentifier
    {
        public static Ber.ObjectIdentifier Decode(IStreamReader input, int length)
        {
            var items = new List<int>();
            if(length > 0)
            {
                var first = Subidentifier.Decode(input, ref length);
                // The first arc is 0 or 1 below 80 and 2 from 80 on, so the second arc under 2 can
                // exceed 39; for example, 85 decodes as 2.5.
                var x = first < 40 ? 0 : first < 80 ? 1 : 2;
                items.Add(x);
                items.Add(first - 40 * x);
            }

            while(length > 0)
            {
                items.Add(Subidentifier.Decode(input, ref length));
            }

            return new Ber.ObjectIdentifier(items.ToArray());
        }

        public static void Encode(IStreamWriter output, Ber.ObjectIdentifier value)
        {
            var items = value.AsArray;
            // An empty identifier has empty contents, and Decode with length zero gives an empty
            // identifier back.
            if(items.Length == 0)
                return;

            Subidentifier.Encode(output, First(items));
            // Starts at index 2 because the first two arcs were written together.
            for(var i = 2; i < items.Length; ++i)
            {
                Subidentifier.Encode(output, items[i]);
            }
        }

        public static int EncodedLength(Ber.ObjectIdentifier value)
        {
            var items = value.AsArray;
            if(items.Length == 0)
                return 0;

            var length = Subidentifier.EncodedLength(First(items));
            for(var i = 2; i < items.Length; ++i)
            {
                length += Subidentifier.EncodedLength(items[i]);
            }

            return length;
        }

        private static int First(int[] items)
        {
            // For 1.3 this is 40 * 1 + 3 = 43; a lone arc is taken as if its second arc were 0.
            return 40 * items[0] + (items.Length > 1 ? items[1] : 0);
        }
    }
}
