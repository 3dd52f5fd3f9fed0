using System;
using Ember.Ber;

namespace Ember.Dtd.Glow
{
    using Ber;

    /// <summary>
    /// Wrapper for values
    /// </summary>
    public sealed class Value : IEncodable
    {
        /// <summary>
        /// Holds one of the five typed wrappers below. It is set once by a constructor and never
        /// replaced, so a Value's ParameterType is fixed for its whole life.
        /// </summary>
        private readonly IInnerValue m_value;

        /// <summary>
        /// Initializes a new <see cref="Value"/> using a <see cref="Double"/> as value.
        /// </summary>
        /// <param name="value"></param>
        public Value(double value)
        {
            // Each constructor picks the wrapper that matches the argument's C# type. That choice
            // alone decides Type and which As* accessor succeeds.
            m_value = new RealValue(value);
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> using a <see cref="String"/> as value.
        /// </summary>
        /// <param name="value"></param>
        public Value(string value)
        {
            // A null string is accepted here. ToString then prints "String()".
            m_value = new StringValue(value);
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> using an <see cref="Octets"/> value.
        /// </summary>
        /// <param name="value"></param>
        public Value(Octets value)
        {
            m_value = new OctetsValue(value);
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> using a <see cref="Int64"/> as value.
        /// </summary>
        /// <param name="value"></param>
        public Value(long value)
        {
            m_value = new IntegerValue(value);
        }

        /// <summary>
        /// Initializes a new <see cref="Value"/> using a <see cref="Boolean"/> as value.
        /// </summary>
        /// <param name="value"></param>
        public Value(bool value)
        {
            m_value = new BooleanValue(value);
        }

        /// <summary>
        /// Gets the <see cref="T:ParameterType"/> of this value.
        /// </summary>
        public ParameterType Type
        {
            // This is read from the wrapper, so it always agrees with the one accessor that does
            // not throw.
            get { return m_value.Type; }
        }

        /// <summary>
        /// Gets the <see cref="T:Double"/> representation of the <see cref="T:Value"/>.
        /// </summary>
        /// <exception cref="InvalidCastException">The <see cref="T:ParameterType"/> of the current <see cref="T:Value"/> is not <see cref="T:ParameterType.Real"/>.</exception>
        public double AsReal
        {
            get
            {
                // This throws InvalidCastException unless the value was built from a double. There
                // is no conversion, so an Integer 3 does not read as 3.0.
                return m_value.AsReal;
            }
        }

        /// <summary>
        /// Gets the <see cref="T:String"/> representation of the <see cref="T:Value"/>.
        /// </summary>
        /// <exception cref="InvalidCastException">The <see cref="T:ParameterType"/> of the current <see cref="T:Value"/> is not <see cref="T:ParameterType.String"/>.</exception>
        public string AsString
        {
            get
            {
                return m_value.AsString;
            }
        }

        /// <summary>
        /// Gets the <see cref="T:Octets"/> representation of the <see cref="T:Value"/>.
        /// </summary>
        /// <exception cref="InvalidCastException">The <see cref="T:ParameterType"/> of the current <see cref="T:Value"/> is not <see cref="T:ParameterType.Octets"/>.</exception>
        public Octets AsOctets
        {
            get
            {
                return m_value.AsOctets;
            }
        }

        /// <summary>
        /// Gets the <see cref="T:Int64"/> representation of the <see cref="T:Value"/>.
        /// </summary>
        /// <exception cref="InvalidCastException">The <see cref="T:ParameterType"/> of the current <see cref="T:Value"/> is not <see cref="T:ParameterType.Integer"/>.</exception>
        public long AsInteger
        {
            get
            {
                // This does not widen or narrow. A Real value throws here instead of being
                // truncated.
                return m_value.AsInteger;
            }
        }

        /// <summary>
        /// Gets the <see cref="T:Boolean"/> representation of the <see cref="T:Value"/>.
        /// </summary>
        /// <exception cref="InvalidCastException">The <see cref="T:ParameterType"/> of the current <see cref="T:Value"/> is not <see cref="T:ParameterType.Boolean"/>.</exception>
        public bool AsBoolean
        {
            get
            {
                return m_value.AsBoolean;
            }
        }

        /// <summary>
        /// Returns a <see cref="T:String"/> that represents the current <see cref="T:Value"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="T:String"/> that represents the current <see cref="T:Value"/>.
        /// </returns>
        public override string ToString()
        {
            // The format is "{Type}({value})", so a Real 1.5 gives "Real(1.5)" under the current
            // culture's number formatting.
            return m_value.ToString();
        }

        /// <summary>
        /// Encodes the <see cref="IEncodable"/> to the specified output using the specified <see cref="Tag"/> as root tag.
        /// </summary>
        /// <param name="output">The <see cref="Encoder"/> to encode to.</param>
        /// <param name="outerTag">The <see cref="Tag"/> to encode in place of the default tag.</param>
        void IEncodable.Encode(Encoder output, Tag outerTag)
        {
            // The caller's tag is passed straight through. The encoded type comes from the
            // wrapper's Write overload, so a Value always encodes as the C# type it was built
            // from.
            m_value.Encode(output, outerTag);
        }

        /// <summary>
        /// This is generic only so that each getter can write "return
        /// ThrowInvalidCastException&lt;T&gt;(...)". It never returns; it always throws.
        /// </summary>
        private static T ThrowInvalidCastException<T>(ParameterType outerType, ParameterType innerType)
        {
            throw new InvalidCastException(string.Format(
                "Types do not match, requested was {0}, but Value is of type {1}.",
                outerType,
                innerType));
        }

        /// <summary>
        /// Each wrapper stores its own ParameterType constant rather than computing it. The
        /// wrappers are structs, but m_value holds them through an interface, so each one is boxed
        /// once.
        /// </summary>
        private struct RealValue : IInnerValue
        {
            private readonly double m_value;

            private readonly ParameterType m_type;

            /// <summary>
            /// m_type is always Real for this struct. The other wrappers follow the same pattern
            /// with their own type.
            /// </summary>
            public RealValue(double value)
            {
                m_value = value;
                m_type = ParameterType.Real;
            }

            public override string ToString()
            {
                return string.Format("{0}({1})", m_type, m_value);
            }

            double IInnerValue.AsReal
            {
                get
                {
                    return m_value;
                }
            }

            string IInnerValue.AsString
            {
                get
                {
                    // The message names the requested type first and the actual type second, for
                    // example "requested was String, but Value is of type Real".
                    return ThrowInvalidCastException<string>(ParameterType.String, m_type);
                }
            }

            Octets IInnerValue.AsOctets
            {
                get
                {
                    return ThrowInvalidCastException<Octets>(ParameterType.Octets, m_type);
                }
            }

            long IInnerValue.AsInteger
            {
                get
                {
                    return ThrowInvalidCastException<long>(ParameterType.Integer, m_type);
                }
            }

            bool IInnerValue.AsBoolean
            {
                get
                {
                    return ThrowInvalidCastException<bool>(ParameterType.Boolean, m_type);
                }
            }

            ParameterType IInnerValue.Type
            {
                get
                {
                    return m_type;
                }
            }

            void IInnerValue.Encode(Encoder output, Tag outerTag)
            {
                // This uses the double overload of Encoder.Write, so the value goes out with a
                // real encoding under outerTag.
                output.Write(outerTag, m_value);
            }
        }

        private struct StringValue : IInnerValue
        {
            private readonly string m_value;

            private readonly ParameterType m_type;

            public StringValue(string value)
            {
                m_value = value;
                m_type = ParameterType.String;
            }

            public override string ToString()
            {
                return string.Format("{0}({1})", m_type, m_value);
            }

            double IInnerValue.AsReal
            {
                get
                {
                    return ThrowInvalidCastException<double>(ParameterType.Real, m_type);
                }
            }

            string IInnerValue.AsString
            {
                get
                {
                    return m_value;
                }
            }

            Octets IInnerValue.AsOctets
            {
                get
                {
                    return ThrowInvalidCastException<Octets>(ParameterType.Octets, m_type);
                }
            }

            long IInnerValue.AsInteger
            {
                get
                {
                    return ThrowInvalidCastException<long>(ParameterType.Integer, m_type);
                }
            }

            bool IInnerValue.AsBoolean
            {
                get
                {
                    return ThrowInvalidCastException<bool>(ParameterType.Boolean, m_type);
                }
            }

            ParameterType IInnerValue.Type
            {
                get
                {
                    return m_type;
                }
            }

            void IInnerValue.Encode(Encoder output, Tag outerTag)
            {
                // This uses the string overload. What happens when the string is null is decided
                // by the Encoder.
                output.Write(outerTag, m_value);
            }
        }

        private struct OctetsValue : IInnerValue
        {
            private readonly Octets m_value;

            private readonly ParameterType m_type;

            public OctetsValue(Octets value)
            {
                m_value = value;
                m_type = ParameterType.Octets;
            }

            public override string ToString()
            {
                return string.Format("{0}({1})", m_type, m_value);
            }

            double IInnerValue.AsReal
            {
                get
                {
                    return ThrowInvalidCastException<double>(ParameterType.Real, m_type);
                }
            }

            string IInnerValue.AsString
            {
                get
                {
                    return ThrowInvalidCastException<string>(ParameterType.String, m_type);
                }
            }

            Octets IInnerValue.AsOctets
            {
                get
                {
                    return m_value;
                }
            }

            long IInnerValue.AsInteger
            {
                get
                {
                    return ThrowInvalidCastException<long>(ParameterType.Integer, m_type);
                }
            }

            bool IInnerValue.AsBoolean
            {
                get
                {
                    return ThrowInvalidCastException<bool>(ParameterType.Boolean, m_type);
                }
            }

            ParameterType IInnerValue.Type
            {
                get
                {
                    return m_type;
                }
            }

            void IInnerValue.Encode(Encoder output, Tag outerTag)
            {
                output.Write(outerTag, m_value);
            }
        }

        private struct IntegerValue : IInnerValue
        {
            private readonly long m_value;

            private readonly ParameterType m_type;

            public IntegerValue(long value)
            {
                m_value = value;
                m_type = ParameterType.Integer;
            }

            public override string ToString()
            {
                return string.Format("{0}({1})", m_type, m_value);
            }

            double IInnerValue.AsReal
            {
                get
                {
                    return ThrowInvalidCastException<double>(ParameterType.Real, m_type);
                }
            }

            string IInnerValue.AsString
            {
                get
                {
                    return ThrowInvalidCastException<string>(ParameterType.String, m_type);
                }
            }

            Octets IInnerValue.AsOctets
            {
                get
                {
                    return ThrowInvalidCastException<Octets>(ParameterType.Octets, m_type);
                }
            }

            long IInnerValue.AsInteger
            {
                get
                {
                    return m_value;
                }
            }

            bool IInnerValue.AsBoolean
            {
                get
                {
                    return ThrowInvalidCastException<bool>(ParameterType.Boolean, m_type);
                }
            }

            ParameterType IInnerValue.Type
            {
                get
                {
                    return m_type;
                }
            }

            void IInnerValue.Encode(Encoder output, Tag outerTag)
            {
                // This uses the long overload, so the full 64-bit range is passed to the encoder.
                output.Write(outerTag, m_value);
            }
        }

        private struct BooleanValue : IInnerValue
        {
            private readonly bool m_value;

            private readonly ParameterType m_type;

            public BooleanValue(bool value)
            {
                m_value = value;
                m_type = ParameterType.Boolean;
            }

            public override string ToString()
            {
                return string.Format("{0}({1})", m_type, m_value);
            }

            double IInnerValue.AsReal
            {
                get
                {
                    return ThrowInvalidCastException<double>(ParameterType.Real, m_type);
                }
            }

            string IInnerValue.AsString
            {
                get
                {
                    return ThrowInvalidCastException<string>(ParameterType.String, m_type);
                }
            }

            Octets IInnerValue.AsOctets
            {
                get
                {
                    return ThrowInvalidCastException<Octets>(ParameterType.Octets, m_type);
                }
            }

            long IInnerValue.AsInteger
            {
                get
                {
                    return ThrowInvalidCastException<long>(ParameterType.Integer, m_type);
                }
            }

            bool IInnerValue.AsBoolean
            {
                get
                {
                    return m_value;
                }
            }

            ParameterType IInnerValue.Type
            {
                get
                {
                    return m_type;
                }
            }

            void IInnerValue.Encode(Encoder output, Tag outerTag)
            {
                output.Write(outerTag, m_value);
            }
        }

        /// <summary>
        /// This is the private contract behind Value. Exactly one As* getter returns a value, and
        /// all the others throw InvalidCastException.
        /// </summary>
        private interface IInnerValue
        {
            ParameterType Type { get; }

            double AsReal { get; }

            string AsString { get; }

            Octets AsOctets { get; }

            long AsInteger { get; }

            bool AsBoolean { get; }

            void Encode(Encoder output, Tag outerTag);
        }
    }
}
