/*
 * Adds helpers to ITypeCodec: a type-wide length, one-call encoding into a new array, and decoding
 * that drops the consumed length.
 */
namespace Lanrotor.Common.Encoding.Extensions
{
    using System.Runtime.CompilerServices;

    public static class TypeCodecExtensions
    {
        /// <summary>
        /// Measures default(T), so the result suits only codecs whose length does not depend on the
        /// value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int EncodedLength<T>(this ITypeCodec<T> codec) => codec.EncodedLength(default);

        /// <summary>
        /// Allocates exactly the item's encoded length and encodes at offset 0.
        /// </summary>
        public static byte[] Encode<T>(this ITypeCodec<T> codec, T item)
        {
            var target = new byte[codec.EncodedLength(item)];
            codec.Encode(item, target, 0);
            return target;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T Decode<T>(this ITypeCodec<T> codec, byte[] data, int offset) => codec.Decode(data, offset, out _);
    }
}
