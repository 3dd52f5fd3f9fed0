using Ember.Ber.Traits;

namespace Ember.Ber
{
	/// <summary>
	/// Performs inline operations for encoding native primitives
	/// to BER encoded octets.
	/// </summary>
	public static class Encoding
	{
		/// <summary>Accurately determines the size of the Value when encoded. </summary>
		/// <param name="value">The value to encode. This value must not be null.</param>
		public static int EncodedLength(long value)
		{
			return Integer.EncodedLength(value);
		}

		/// <summary>Accurately determines the size of the Value when encoded. </summary>
		/// <param name="value">The value to encode. This value must not be null.</param>
		public static int EncodedLength(double value)
		{
			return Real.EncodedLength(value);
		}

		/// <summary>Accurately determines the size of the Value when encoded. </summary>
		/// <param name="value">The value to encode. This value must not be null.</param>
		public static int EncodedLength(bool value)
		{
			return Ber.Traits.Boolean.EncodedLength(value);
		}

		/// <summary>Accurately determines the size of the Value when encoded. </summary>
		/// <param name="value">The value to encode. This value must not be null.</param>
		public static int EncodedLength(string value)
		{
			return UTF8String.EncodedLength(value);
		}

		/// <summary>Accurately determines the size of the Value when encoded. </summary>
		/// <param name="value">The value to encode. This value must not be null.</param>
		public static int EncodedLength(ObjectIdentifier value)
		{
			return Ber.Traits.ObjectIdentifier.EncodedLength(value);
		}

		/// <summary>Accurately determines the size of the Value when encoded. </summary>
		/// <param name="value">The value to encode. This value must not be null.</param>
		public static int EncodedLength(RelativeObjectIdentifier value)
		{
			return Ber.Traits.RelativeObjectIdentifier.EncodedLength(value);
		}

		/// <summary>Accurately determines the size of the Value when encoded. </summary>
		/// <param name="value">The value to encode. This value must not be null.</param>
		public static int EncodedLength(Octets value)
		{
			return Ber.Traits.Octets.EncodedLength(value);
		}

		/// <summary>Accurately determines the size of the Value when encoded. </summary>
		/// <param name="value">The value to encode. This value must not be null.</param>
		public static int EncodedLength(Length value)
		{
			return Ber.Traits.Length.EncodedLength(value);
		}

		/// <summary>Accurately determines the size of the Value when encoded. </summary>
		/// <param name="value">The value to encode. This value must not be null.</param>
		public static int EncodedLength(Tag value)
		{
			return Ber.Traits.Tag.EncodedLength(value);
		}

		/// <summary>Accurately determines the size of the type, as a <see cref="Tag"/> when encoded. </summary>
		/// <param name="type">The value to encode. This value must not be null.</param>
		public static int EncodedLength(IType type)
		{
			// The size of a type is the size of its tag, since a type is written as its tag.
			return EncodedLength(type.Tag);
		}

		/// <summary>Encode a long integer value to the output stream.</summary>
		/// <exception cref="EncodingException">
		/// <paramref name="output" /> or <paramref name="value" /> was <see langword="null" />
		/// </exception>
		/// <param name="output">The output stream to encode to.</param>
		/// <param name="value">The value to encode, with an implied Tag of value <see cref="Ber.Tag.Numeric.Integer" />.</param>
		public static void Encode(IStreamWriter output, long value)
		{
			Integer.Encode(output, value);
		}

		/// <summary>Encode a double floating point value to the output stream.</summary>
		/// <exception cref="EncodingException">
		/// <paramref name="output" /> or <paramref name="value" /> was <see langword="null" />
		/// </exception>
		/// <param name="output">The output stream to encode to.</param>
		/// <param name="value">The value to encode, with an implied Tag of value <see cref="Ber.Tag.Numeric.Real" />.</param>
		public static void Encode(IStreamWriter output, double value)
		{
			Real.Encode(output, value);
		}

		/// <summary>Encode a boolean value to the output stream.</summary>
		/// <exception cref="EncodingException"><paramref name="output" /> or <paramref name="value" /> was <see langword="null" /></exception>
		/// <param name="output">The output stream to encode to.</param>
		/// <param name="value">The value to encode, with an implied Tag of value <see cref="Ber.Tag.Numeric.Boolean" />.</param>
		public static void Encode(IStreamWriter output, bool value)
		{
			Ber.Traits.Boolean.Encode(output, value);
		}

		/// <summary>Emit a UTF-8 string to the current insertion of this array.</summary>
		/// <exception cref="EncodingException"><paramref name="output" /> or <paramref name="value" /> was <see langword="null" /></exception>
		/// <param name="output">The output stream to encode to.</param>
		/// <param name="value">The value to encode, with an implied Tag of value <see cref="Ber.Tag.Numeric.UTF8String" />.</param>
		public static void Encode(IStreamWriter output, string value)
		{
			UTF8String.Encode(output, value);
		}

		/// <summary>Encode a relative OID value to the output stream.</summary>
		/// <exception cref="EncodingException"><paramref name="output" /> or <paramref name="value" /> was <see langword="null" /></exception>
		/// <param name="output">The output stream to encode to.</param>
		/// <param name="value">
		/// The value to encode, with an implied Tag of value
		/// <see cref="Ber.Tag.Numeric.RelativeObjectIdentifier" />.
		/// </param>
		public static void Encode(IStreamWriter output, RelativeObjectIdentifier value)
		{
			Ber.Traits.RelativeObjectIdentifier.Encode(output, value);
		}

		/// <summary>Encode an OID value to the output stream.</summary>
		/// <exception cref="EncodingException"><paramref name="output" /> or <paramref name="value" /> was <see langword="null" /></exception>
		/// <param name="output">The output stream to encode to.</param>
		/// <param name="value">
		/// The value to encode, with an implied Tag of value
		/// <see cref="Ber.Tag.Numeric.ObjectIdentifier" />.
		/// </param>
		public static void Encode(IStreamWriter output, ObjectIdentifier value)
		{
			Ber.Traits.ObjectIdentifier.Encode(output, value);
		}

		/// <summary>Encode an octet array value to the output stream.</summary>
		/// <exception cref="EncodingException"><paramref name="output" /> or <paramref name="value" /> was <see langword="null" /></exception>
		/// <param name="output">The output stream to encode to.</param>
		/// <param name="value">The value to encode, with an implied Tag of value <see cref="Ber.Tag.Numeric.OctetString" />.</param>
		public static void Encode(IStreamWriter output, Octets value)
		{
			Ber.Traits.Octets.Encode(output, value);
		}

		/// <summary>Encode a length at the output stream.</summary>
		/// <exception cref="EncodingException"><paramref name="output" /> or <paramref name="value" /> was <see langword="null" /></exception>
		/// <param name="output">The output stream to encode to.</param>
		/// <param name="value">The length to encode.</param>
		public static void Encode(IStreamWriter output, Length value)
		{
			Ber.Traits.Length.Encode(output, value);
		}

		/// <summary>Encode a tag at the output stream.</summary>
		/// <exception cref="EncodingException"><paramref name="output" /> or <paramref name="value" /> was <see langword="null" /></exception>
		/// <param name="output">The output stream to encode to.</param>
		/// <param name="value">The tag to encode.</param>
		public static void Encode(IStreamWriter output, Tag value)
		{
			Ber.Traits.Tag.Encode(output, value);
		}

		/// <summary>Encode the tag of a type at the output stream.</summary>
		/// <exception cref="EncodingException"><paramref name="output" /> or <paramref name="type" /> was <see langword="null" /></exception>
		/// <param name="output">The output stream to encode to.</param>
		/// <param name="type">The type whose tag is encoded.</param>
		public static void Encode(IStreamWriter output, IType type)
		{
			// A type is written only as its tag, with no length or content.
			Encode(output, type.Tag);
		}
	}
}
