using System.Linq;
using Ember.Ber.Traits;

namespace Ember.Ber
{
    /// <summary>
    /// Provides inline helpers to decode primitives and containers from the
    /// BER subsystem.
    /// </summary>
    /// <exception cref="DecodingException">Could not decode the object from
    /// the specified stream given the length constraints.</exception>
    /// <exception cref="DecodingException"><paramref name="encodedLength" /> was zero or
    /// negative for an integral type; Boolean, Integer; and the stream ran out
    /// for a string or OID type.</exception>
    public static class Decoding
	{
		/// <summary>
		/// Read <see cref="long" /> from the stream as a BER integer.
		/// </summary>
		/// <param name="input">The stream. This value must not be null.</param>
		/// <param name="encodedLength">The length.</param>
	    public static long DecodeInteger(IStreamReader input, Length encodedLength)
		{
		    // Each helper reads exactly the given length from the stream; the length must be
		    // definite, because a negative indefinite value has no byte count.
		    return Integer.Decode(input, encodedLength.Value);
		}

		/// <summary>
		/// Read <see cref="double" /> from the stream as a BER real.
		/// </summary>
		/// <param name="input">The stream. This value must not be null.</param>
		/// <param name="encodedLength">The length.</param>
		public static double DecodeReal(IStreamReader input, Length encodedLength)
		{
			return Real.Decode(input, encodedLength.Value);
		}

		/// <summary>
		/// Read <see cref="bool" /> from the stream as a BER boolean.
		/// </summary>
		/// <param name="input">The stream. This value must not be null.</param>
		/// <param name="encodedLength">The length.</param>
		public static bool DecodeBoolean(IStreamReader input, Length encodedLength)
		{
			return Ber.Traits.Boolean.Decode(input, encodedLength.Value);
		}

		/// <summary>
		/// Read <see cref="string" /> from the stream as a BER "UTF-8" string.
		/// </summary>
		/// <param name="input">The stream. This value must not be null.</param>
		/// <param name="encodedLength">The length.</param>
		public static string DecodeUTF8String(IStreamReader input, Length encodedLength)
		{
			return UTF8String.Decode(input, encodedLength.Value);
		}

		/// <summary>
		/// Read <see cref="RelativeObjectIdentifier" /> from the stream as a BER relative OID.
		/// </summary>
		/// <param name="input">The stream. This value must not be null.</param>
		/// <param name="encodedLength">The length.</param>
		public static RelativeObjectIdentifier DecodeRelativeObjectIdentifier(IStreamReader input, Length encodedLength)
		{
			return Ber.Traits.RelativeObjectIdentifier.Decode(input, encodedLength.Value);
		}

		/// <summary>
		/// Read <see cref="ObjectIdentifier" /> from the stream as a BER OID.
		/// </summary>
		/// <param name="input">The stream. This value must not be null.</param>
		/// <param name="encodedLength">The length.</param>
		public static ObjectIdentifier DecodeObjectIdentifier(IStreamReader input, Length encodedLength)
		{
			return Ber.Traits.ObjectIdentifier.Decode(input, encodedLength.Value);
		}

		/// <summary>
		/// Read <see cref="Ber.Octets" /> from the stream as a BER octet array.
		/// </summary>
		/// <param name="input">The stream. This value must not be null.</param>
		/// <param name="encodedLength">The length.</param>
		public static Octets DecodeOctets(IStreamReader input, Length encodedLength)
		{
			return Ber.Traits.Octets.Decode(input, encodedLength.Value);
		}

		/// <summary>
		/// Read a BER <see cref="Length" /> from the stream.
		/// </summary>
		/// <param name="input">The stream. This value must not be null.</param>
		public static Length DecodeLength(IStreamReader input)
		{
			// This reads the short or long form exactly as the decoder does when a length is
			// complete.
			return Ber.Traits.Length.Decode(input);
		}

		/// <summary>
		/// Read a BER <see cref="Tag" /> from the stream.
		/// </summary>
		/// <param name="input">The stream. This value must not be null.</param>
		public static Tag DecodeTag(IStreamReader input)
		{
			// Tags are decoded here in their full form, without the reduction to a primitive tag
			// that explicit decoding applies.
			return Ber.Traits.Tag.Decode(input);
		}
	}
}
