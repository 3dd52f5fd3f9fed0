/*
 * Write overloads for optional values. Each one returns without writing anything when the value is
 * null, so an absent field produces no output, not even its tag. Nullable enums are written as
 * their long integer value, int arrays as relative object identifiers, and arrays of encodables as
 * a container whose items each carry the collection-item tag.
 */
using Ember.Ber;

namespace Ember.Dtd.Glow.Extensions
{
    internal static class EncoderExtensions
    {
        public static void Write(this Encoder output, Tag outerTag, IEncodable value)
        {
            // A null value means the field is absent; the outer tag is not written either.
            if (value == null) return;

            value.Encode(output, outerTag);
        }

        public static void Write(this Encoder output, Tag outerTag, int[] value)
        {
            if (value == null) return;

            // The int array is written under outerTag as a relative object identifier; for
            // example, [1, 5, 9] becomes an identifier with those three components.
            output.Write(outerTag, new RelativeObjectIdentifier(value));
        }

        public static void Write(this Encoder output, Tag outerTag, Access? value)
        {
            if (value == null) return;

            // Widening the enum to long sends it through the encoder's integer writer; for
            // example, a member whose underlying value is 3 is written as the integer 3.
            output.Write(outerTag, (long) value.Value);
        }

        public static void Write(this Encoder output, Tag outerTag, CommandType? value)
        {
            if (value == null) return;

            output.Write(outerTag, (long) value.Value);
        }

        public static void Write(this Encoder output, Tag outerTag, ConnectionDisposition? value)
        {
            if (value == null) return;

            output.Write(outerTag, (long) value.Value);
        }

        public static void Write(this Encoder output, Tag outerTag, ConnectionOperation? value)
        {
            if (value == null) return;

            output.Write(outerTag, (long) value.Value);
        }

        public static void Write(this Encoder output, Tag outerTag, DirFieldMask? value)
        {
            if (value == null) return;

            output.Write(outerTag, (long) value.Value);
        }

        public static void Write(this Encoder output, Tag outerTag, MatrixAddressingMode? value)
        {
            if (value == null) return;

            output.Write(outerTag, (long) value.Value);
        }

        public static void Write(this Encoder output, Tag outerTag, MatrixType? value)
        {
            if (value == null) return;

            output.Write(outerTag, (long) value.Value);
        }

        public static void Write(this Encoder output, Tag outerTag, ParameterType? value)
        {
            if (value == null) return;

            output.Write(outerTag, (long) value.Value);
        }

        public static void Write(this Encoder output, Tag outerTag, StreamFormat? value)
        {
            if (value == null) return;

            output.Write(outerTag, (long) value.Value);
        }

        public static void Write<T>(this Encoder output, Tag outerTag, T[] values) where T : IEncodable
        {
            // Uses a universal Sequence as the container type when none is given.
            Write(output, outerTag, values, UniversalType.Sequence);
        }

        public static void Write<T>(this Encoder output, Tag outerTag, T[] values, IType containerType) where T : IEncodable
        {
            // A null array writes nothing, while an empty array still writes an empty container.
            if (values == null) return;

            // Every enter must be matched by the leave below, with the items written in between.
            output.WriteEnterContainer(outerTag, containerType);

            for (int i = 0, ii = values.Length; i < ii; i++)
            {
                // Each item is written under the collection-item tag, whatever the outer tag is.
                // For a reference type T, a null entry throws NullReferenceException here.
                values[i].Encode(output, Tags.CollectionItem);
            }

            output.WriteLeaveContainer();
        }
    }
}
