/*
 * Fixes Variant's conversion rules: text round trips used for settings, parsing text into the type
 * a CLR type picks, conversions between numeric types, octet and boolean rules, fallbacks for
 * unreadable text, equality and hashing, and ordering. Each test builds values with the typed
 * constructors and reads them back through the As accessors. The expected values here are the
 * behaviour that other code relies on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Types;
using Xunit;

namespace Tests.Lanrotor
{
    public class VariantTests
    {
        // Settings store every value through AsString and restore it as a String variant, which is
        // then read back with the accessor of the original type.
        [Fact]
        public void EachTypeRoundTripsThroughItsText()
        {
            // Each value goes to text and back through a String variant. 0.1f and 1/3 only survive
            // if the text keeps enough digits for an exact round trip.
            Assert.Equal(-42, new Variant(new Variant(-42).AsString()).AsInt32());
            Assert.Equal(long.MinValue, new Variant(new Variant(long.MinValue).AsString()).AsInt64());
            Assert.Equal(0.1f, new Variant(new Variant(0.1f).AsString()).AsSingle());
            Assert.Equal(1.0 / 3.0, new Variant(new Variant(1.0 / 3.0).AsString()).AsDouble());
            Assert.True(new Variant(new Variant(true).AsString()).AsBool());
            Assert.False(new Variant(new Variant(false).AsString()).AsBool());
            // Octets become hex text that AsOctets reads back to the same bytes, a trailing zero
            // octet included.
            Assert.Equal(new byte[] { 0x0A, 0xFF, 0 }, new Variant(new Variant(new byte[] { 0x0A, 0xFF, 0 }).AsString()).AsOctets());
            Assert.Equal("text", new Variant("text").ToString());
            // Void gives empty text instead of throwing, unlike AsInt32 on Void.
            Assert.Equal(string.Empty, Variant.Void.AsString());
        }

        [Fact]
        public void TextIsParsedIntoTheTypeOfTheClrType()
        {
            // The CLR type picks the variant type, so "7" read for long equals an Int64 variant
            // and text read for byte[] is taken as hex.
            Assert.Equal(new Variant(7L), new Variant(typeof(long), "7"));
            Assert.Equal(new Variant(2.5f), new Variant(typeof(float), "2.5"));
            Assert.Equal(new Variant(true), new Variant(typeof(bool), "True"));
            Assert.Equal(new Variant(new byte[] { 0xAB }), new Variant(typeof(byte[]), "ab"));
            // For string the text stays a String even though it looks like a number.
            Assert.Equal(VariantType.String, new Variant(typeof(string), "7").Type);
        }

        [Fact]
        public void NumbersConvertAcrossTypes()
        {
            Assert.Equal(5, new Variant(5L).AsInt32());
            Assert.Equal(5L, new Variant(5).AsInt64());
            Assert.Equal(2.5f, new Variant(2.5).AsSingle());
            Assert.Equal(3.0, new Variant(3L).AsDouble());
            // A double becomes an integer by truncating toward zero: -2.9 gives -2.
            Assert.Equal(-2L, new Variant(-2.9).AsInt64());
            Assert.Equal((short)12, new Variant("12").AsInt16());
            // Any nonzero number is true, 0.5 included; true becomes the number 1.
            Assert.True(new Variant(0.5).AsBool());
            Assert.Equal(1, new Variant(true).AsInt32());
            Assert.True(new Variant(7).IsNumeric);
            Assert.False(new Variant("7").IsNumeric);
        }

        [Fact]
        public void OctetsAndFlagsConvertAsTheHelpersDefine()
        {
            Assert.Equal(265, new Variant(new byte[] { 10, 0xFF }).AsInt32());
            // Octets are true when at least one octet is nonzero, wherever it is.
            Assert.True(new Variant(new byte[] { 0, 0, 1 }).AsBool());
            Assert.False(new Variant(new byte[] { 0, 0 }).AsBool());
            Assert.Equal(new byte[] { 1 }, new Variant(true).AsOctets());
            // Hex text is read in either case: 0aFf gives 0A FF.
            Assert.Equal(new byte[] { 0x0A, 0xFF }, new Variant("0aFf").AsOctets());
        }

        [Fact]
        public void UnreadableTextGivesZeroAndVoidHasNoNumber()
        {
            // Text that does not parse, and empty text, gives 0 or false instead of throwing; only
            // "1" is shown reading as true.
            Assert.Equal(0, new Variant("abc").AsInt32());
            Assert.Equal(0, new Variant(string.Empty).AsInt64());
            Assert.False(new Variant("abc").AsBool());
            Assert.True(new Variant("1").AsBool());
            // Void has no number and an Int32 has no octets; both throw InvalidCastException.
            Assert.Throws<InvalidCastException>(() => Variant.Void.AsInt32());
            Assert.Throws<InvalidCastException>(() => new Variant(1).AsOctets());
        }

        [Fact]
        public void EqualityAndHashFollowTypeAndValue()
        {
            Assert.Equal(new Variant("a"), new Variant("a"));
            Assert.Equal(new Variant(3).GetHashCode(), new Variant(3).GetHashCode());
            // The type is part of equality, so Int32 3 and Int64 3 differ.
            Assert.NotEqual(new Variant(3), new Variant(3L));
            Assert.NotEqual(new Variant(3), new Variant(4));
            // NaN equals NaN here, unlike the == operator on double.
            Assert.Equal(new Variant(double.NaN), new Variant(double.NaN));
            // Octet arrays compare and hash by content, not by reference.
            Assert.Equal(new Variant(new byte[] { 1, 2 }), new Variant(new byte[] { 1, 2 }));
            Assert.Equal(new Variant(new byte[] { 1, 2 }).GetHashCode(), new Variant(new byte[] { 1, 2 }).GetHashCode());

            // Under VariantEqualityComparer, Int64 1 and String "1" are separate keys, and Int32 1
            // matches neither of them.
            var table = new Dictionary<Variant, int>(new VariantEqualityComparer()) { { new Variant(1L), 1 }, { new Variant("1"), 2 } };
            Assert.Equal(1, table[new Variant(1L)]);
            Assert.Equal(2, table[new Variant("1")]);
            Assert.False(table.ContainsKey(new Variant(1)));
        }

        [Fact]
        public void ComparerOrdersByTypeThenValue()
        {
            IComparer<Variant> comparer = new VariantComparer();
            var values = new[]
            {
                new Variant("b"), new Variant(2L), new Variant(new byte[] { 1, 2 }), new Variant(true),
                new Variant(-1), new Variant(new byte[] { 1 }), new Variant("a"), new Variant(false), new Variant(1.5), new Variant(-3L),
            };

            var sorted = values.OrderBy(value => value, comparer).ToArray();

            // Values are ordered by type first, then by value. Int32 -1 comes before every Int64,
            // so it precedes -3. Then come Int64 by value, Double, false before true, strings, and
            // octets with the shorter prefix first.
            Assert.Equal(
                new[] { "-1", "-3", "2", "1.5", "False", "True", "a", "b", "01", "0102" },
                sorted.Select(value => value.AsString()).ToArray());
            Assert.True(new Variant(1).CompareTo(new Variant(2)) < 0);
            Assert.True(new Variant("b").CompareTo(new Variant("a")) > 0);
            // In this comparer NaN sorts below other doubles and compares equal to itself.
            Assert.True(comparer.Compare(new Variant(double.NaN), new Variant(1.0)) < 0);
            Assert.Equal(0, comparer.Compare(new Variant(double.NaN), new Variant(double.NaN)));
        }
    }
}
