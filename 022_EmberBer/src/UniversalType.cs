/*
 * Names a universal tag number as a type and compares types by tag class and number. The static
 * fields cover the universal types used here, each built by the private constructor with the
 * Universal class. The internal constructor wraps a tag as given.
 */
using System;

namespace Ember.Ber
{
    /// <summary>
    /// A Universal class type; two values are equal when tag class and number match, whether the
    /// tag is primitive or constructed.
    /// </summary>
    public struct UniversalType:
        IType,
        IEquatable<UniversalType>
    {
        public static readonly UniversalType Boolean = new UniversalType(1);
        public static readonly UniversalType Integer = new UniversalType(2);
        public static readonly UniversalType OctetString = new UniversalType(4);
        public static readonly UniversalType ObjectIdentifier = new UniversalType(6);
        public static readonly UniversalType Real = new UniversalType(9);
        public static readonly UniversalType UTF8String = new UniversalType(12);
        public static readonly UniversalType RelativeOid = new UniversalType(13);
        public static readonly UniversalType Sequence = new UniversalType(16);
        public static readonly UniversalType Set = new UniversalType(17);

        internal UniversalType(Tag tag)
        {
            _tag = tag;
        }

        /// <summary>
        /// Builds a Universal class tag from the number, for example 16 for SEQUENCE.
        /// </summary>
        private UniversalType(int value)
        {
            _tag = new Tag(Class.Universal, value);
        }

        /// <summary>
        /// Gets the tag number of the type.
        /// </summary>
        public int Value
        {
            get
            {
                return _tag.Number;
            }
        }

        /// <summary>
        /// Gets the tag of the type.
        /// </summary>
        public Tag Tag
        {
            get
            {
                return _tag;
            }
        }

        public override bool Equals(object obj)
        {
            // Only a boxed UniversalType can be equal; any other IType with the same tag is not.
            return obj != null && obj.GetType() == GetType() && Equals((UniversalType)obj);
        }

        public override string ToString()
        {
            // Shows the number only, for example U-12 for UTF8String.
            return string.Format("U-{0}", _tag.Number);
        }

        public override int GetHashCode()
        {
            return _tag.GetHashCode();
        }

        public static bool operator==(UniversalType x, UniversalType y)
        {
            // Both operators delegate to Equals(UniversalType), so they follow the same class and
            // number rule.
            return x.Equals(y);
        }

        public static bool operator!=(UniversalType x, UniversalType y)
        {
            return !x.Equals(y);
        }

        public bool Equals(UniversalType other)
        {
            // Compares the class through its Value together with the tag number; no other part of
            // the tag is compared.
            return (other._tag.Class.Value == _tag.Class.Value && other._tag.Number == _tag.Number);
        }

        readonly Tag _tag;
    }
}
