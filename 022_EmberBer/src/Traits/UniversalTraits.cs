/*
 * Exposes one IUniversalTraits instance per universal leaf type, each built once when the class is
 * first used. Each is a Codec that stores the UniversalType and three delegates from the matching
 * static codec class. Callers can then size, write and read contents through a single interface.
 */
using System;

namespace Ember.Ber.Traits
{
    /// <summary>
    /// The <see cref="IUniversalTraits{T}"/> of the universal leaf types, each joining a
    /// <see cref="UniversalType"/> with its codec.
    /// </summary>
    public static class UniversalTraits
    {
        /// <summary>
        /// Traits.Boolean names the codec class, because the unqualified name Boolean here refers
        /// to this property.
        /// </summary>
        public static IUniversalTraits<bool> Boolean { get; } =
            new Codec<bool>(UniversalType.Boolean, Traits.Boolean.EncodedLength, Traits.Boolean.Encode, Traits.Boolean.Decode);

        public static IUniversalTraits<long> Integer { get; } =
            new Codec<long>(UniversalType.Integer, Traits.Integer.EncodedLength, Traits.Integer.Encode, Traits.Integer.Decode);

        public static IUniversalTraits<double> Real { get; } =
            new Codec<double>(UniversalType.Real, Traits.Real.EncodedLength, Traits.Real.Encode, Traits.Real.Decode);

        public static IUniversalTraits<string> UTF8String { get; } =
            new Codec<string>(UniversalType.UTF8String, Traits.UTF8String.EncodedLength, Traits.UTF8String.Encode, Traits.UTF8String.Decode);

        /// <summary>
        /// Octet strings are carried as Ber.Octets rather than as byte arrays, matching
        /// Traits.Octets.
        /// </summary>
        public static IUniversalTraits<Ber.Octets> Octets { get; } =
            new Codec<Ber.Octets>(UniversalType.OctetString, Traits.Octets.EncodedLength, Traits.Octets.Encode, Traits.Octets.Decode);

        public static IUniversalTraits<Ber.RelativeObjectIdentifier> RelativeObjectIdentifier { get; } =
            new Codec<Ber.RelativeObjectIdentifier>(UniversalType.RelativeOid, Traits.RelativeObjectIdentifier.EncodedLength,
                Traits.RelativeObjectIdentifier.Encode, Traits.RelativeObjectIdentifier.Decode);

        public static IUniversalTraits<Ber.ObjectIdentifier> ObjectIdentifier { get; } =
            new Codec<Ber.ObjectIdentifier>(UniversalType.ObjectIdentifier, Traits.ObjectIdentifier.EncodedLength,
                Traits.ObjectIdentifier.Encode, Traits.ObjectIdentifier.Decode);

        /// <summary>
        /// Forwards each call to its delegate and adds no checks of its own; the universal type is
        /// fixed at construction.
        /// </summary>
        private sealed class Codec<T> : IUniversalTraits<T>
        {
            private readonly Func<T, int> _encodedLength;
            private readonly Action<IStreamWriter, T> _encode;
            private readonly Func<IStreamReader, int, T> _decode;

            public Codec(UniversalType type, Func<T, int> encodedLength, Action<IStreamWriter, T> encode, Func<IStreamReader, int, T> decode)
            {
                Type = type;
                _encodedLength = encodedLength;
                _encode = encode;
                _decode = decode;
            }

            public UniversalType Type { get; }

            public int EncodedLength(T value) => _encodedLength(value);

            public void Encode(IStreamWriter output, T value) => _encode(output, value);

            /// <summary>
            /// The length argument is the length of the contents, passed straight through to the
            /// decoder.
            /// </summary>
            public T Decode(IStreamReader input, int encodedLength) => _decode(input, encodedLength);
        }
    }
}
