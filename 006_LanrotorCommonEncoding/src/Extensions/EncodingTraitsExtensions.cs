/*
 * Extends IEncodingTraits with fixed per-type lengths, a bool encoder and two Variant encoders
 * that dispatch on the variant's type to the traits' own Encode overloads. The Variant path only
 * routes values and copies raw octets; byte order and layout are left to the IEncodingTraits
 * implementation. Every encoder writes into a caller-supplied array at an offset and returns the
 * number of bytes written, so callers advance their offset by that result.
 */
namespace Lanrotor.Common.Encoding.Extensions
{
    using Lanrotor.Common.Types;
    using System;
    using System.Runtime.CompilerServices;

    public static class EncodingTraitsExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int EncodedLength(this IEncodingTraits t, byte value) => EncodedLengthOf.Unsigned8;

        /// <summary>
        /// A char is counted as one byte here, not as the two bytes of sizeof(char).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int EncodedLength(this IEncodingTraits t, char value) => EncodedLengthOf.Unsigned8;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int EncodedLength(this IEncodingTraits t, short value) => EncodedLengthOf.Signed16;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int EncodedLength(this IEncodingTraits t, ushort value) => EncodedLengthOf.Unsigned16;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int EncodedLength(this IEncodingTraits t, int value) => EncodedLengthOf.Signed32;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int EncodedLength(this IEncodingTraits t, uint value) => EncodedLengthOf.Unsigned32;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int EncodedLength(this IEncodingTraits t, long value) => EncodedLengthOf.Signed64;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int EncodedLength(this IEncodingTraits t, ulong value) => EncodedLengthOf.Unsigned64;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int EncodedLength(this IEncodingTraits t, float value) => EncodedLengthOf.Single;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int EncodedLength(this IEncodingTraits t, double value) => EncodedLengthOf.Double;

        /// <summary>
        /// Writes true as 1 and false as 0 in a single byte; target must have room at offset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Encode(this IEncodingTraits t, bool value, byte[] target, int offset)
        {
            target[offset] = (byte)(value ? 1 : 0);
            return EncodedLengthOf.Unsigned8;
        }

        /// <summary>
        /// Encodes the variant at its natural width and returns the bytes written. Octets are
        /// copied whole with no length prefix, so a reader needs the length from elsewhere, and
        /// target must hold octets.Length bytes from offset. An unlisted VariantType throws
        /// InvalidOperationException.
        /// </summary>
        public static int Encode(this IEncodingTraits t, Variant value, byte[] target, int offset)
        {
            switch (value.Type)
            {
                case VariantType.Bool:
                    return t.Encode(value.AsBool(), target, offset);
                case VariantType.Octets:
                    var octets = value.AsOctets();
                    Array.Copy(octets, 0, target, offset, octets.Length);
                    return octets.Length;
                case VariantType.Int32:
                    return t.Encode(value.AsInt32(), target, offset);
                case VariantType.Int64:
                    return t.Encode(value.AsInt64(), target, offset);
                case VariantType.Double:
                    return t.Encode(value.AsDouble(), target, offset);
                case VariantType.Single:
                    return t.Encode(value.AsSingle(), target, offset);
                default:
                    throw new InvalidOperationException($"Unsupported Type ({value.Type})");
            }
        }

        /// <summary>
        /// Like the overload above, but integer and octet values are fitted to encodedLength bytes.
        /// </summary>
        public static int Encode(this IEncodingTraits t, Variant value, int encodedLength, byte[] target, int offset)
        {
            switch (value.Type)
            {
                case VariantType.Bool:
                    return t.Encode(value.AsBool(), target, offset);
                // Octets are cut to at most encodedLength bytes: with encodedLength 4, a 6-byte
                // array writes 4 and returns 4, while a 2-byte array writes 2 and returns 2,
                // leaving the other target bytes untouched.
                case VariantType.Octets:
                    var octets = value.AsOctets();
                    var length = Math.Min(encodedLength, octets.Length);
                    Array.Copy(octets, 0, target, offset, length);
                    return length;
                // An Int32 variant is read through AsInt64 so that it reaches the length-taking
                // long overload, the same path Int64 takes.
                case VariantType.Int32:
                    return t.Encode(value.AsInt64(), encodedLength, target, offset);
                case VariantType.Int64:
                    return t.Encode(value.AsInt64(), encodedLength, target, offset);
                // Floating-point values keep their fixed width; encodedLength is ignored for them.
                case VariantType.Double:
                    return t.Encode(value.AsDouble(), target, offset);
                case VariantType.Single:
                    return t.Encode(value.AsSingle(), target, offset);
                default:
                    throw new InvalidOperationException($"Unsupported Type ({value.Type})");
            }
        }

        /// <summary>
        /// Gives a by-value form of the ref-length Decode for callers that know the width in
        /// advance.
        /// </summary>
        public static long Decode(this IEncodingTraits t, byte[] data, int offset, int encodedLength, long @default)
        {
            // Copies into a local so that any change the ref overload makes to the length never
            // reaches the caller.
            var length = encodedLength;
            return t.Decode(data, offset, ref length, @default);
        }
    }
}
