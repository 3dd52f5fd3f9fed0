/*
 * Extension overloads take nullable values and write an element only when a value is present. A
 * null argument returns without touching the encoder, so no tag or content is emitted for it.
 * Otherwise each overload unwraps the value and passes it, with the same tag, to the matching
 * non-nullable Encoder.Write.
 */
using Ember.Ber.Impl;

namespace Ember.Ber.Extensions
{
    public static class EncoderExtensions
    {
        public static void Write(this Encoder encoder, Tag outer, bool? value)
        {
            // An absent optional value is skipped, not encoded as an empty element.
            if (!value.HasValue)
            {
                return;
            }

            encoder.Write(outer, value.Value);
        }

        public static void Write(this Encoder encoder, Tag outer, long? value)
        {
            if (!value.HasValue)
            {
                return;
            }

            encoder.Write(outer, value.Value);
        }


        public static void Write(this Encoder encoder, Tag outer, double? value)
        {
            if (!value.HasValue)
            {
                return;
            }

            encoder.Write(outer, value.Value);
        }

        public static void Write(this Encoder encoder, Tag outer, Octets? value)
        {
            if (!value.HasValue)
            {
                return;
            }

            encoder.Write(outer, value.Value);
        }

        public static void Write(this Encoder encoder, Tag outer, RelativeObjectIdentifier? value)
        {
            if (!value.HasValue)
            {
                return;
            }

            encoder.Write(outer, value.Value);
        }
    }
}
