using System;

namespace Ember.Ber
{
    /// <summary>
    /// Specifies the class of a type for which a tag value must be interpreted.
    /// </summary>
    public struct Class: IEquatable<Class>
    {
        internal byte Value
        {
            get
            {
                return _value;
            }
        }

        /// <summary>
        /// Reads the class from the top two bits of an identifier octet, so 0xA3 &gt;&gt; 6 is 2,
        /// giving ContextSpecific. Values of 256 or more and negative values shift outside 0..3 and
        /// throw.
        /// </summary>
        internal static Class Get(int value)
        {
            switch (value >> 6)
            {
                case 0x00:
                    return Universal;
                case 0x01:
                    return Application;
                case 0x02:
                    return ContextSpecific;
                case 0x03:
                    return Private;
                default:
                    throw new ArgumentException("value");
            }
        }

        /// <summary>
        /// Universal tags indicate a fundamental standard type.
        /// </summary>
        public static readonly Class Universal       = new Class(0x00);

        /// <summary>
        /// Application-Wide tags indicate a type defined in the application layer.
        /// </summary>
        public static readonly Class Application     = new Class(0x40);

        /// <summary>
        /// Context-Specific tags indicate a type dependent upon the ordering of fields.
        /// </summary>
        public static readonly Class ContextSpecific = new Class(0x80);

        /// <summary>
        /// Private-Use tags indicate a type that must have foreknowledge of the contract.
        /// </summary>
        public static readonly Class Private         = new Class(0xC0);

        public override bool Equals(object obj)
        {
            return obj != null && obj.GetType() == typeof(Class) && Equals((Class)obj);
        }

        public override int GetHashCode()
        {
            return _value;
        }

        public override string ToString()
        {
            switch (_value >> 6)
            {
                case 0x00:
                    return "U";
                case 0x01:
                    return "A";
                case 0x02:
                    return "C";
                case 0x03:
                    return "P";
                default:
                    return "?";
            }
        }

        /// <summary>
        /// Compares the raw byte, matching Equals(Class).
        /// </summary>
        public static bool operator==(Class x, Class y)
        {
            return x._value == y._value;
        }

        public static bool operator!=(Class x, Class y)
        {
            return (x._value != y._value);
        }

        /// <summary>
        /// Private, so only the four static fields are created, apart from default(Class), whose
        /// zero byte equals Universal.
        /// </summary>
        private Class(byte value)
        {
            _value = value;
        }

        public bool Equals(Class other)
        {
            return _value == other._value;
        }

        /// <summary>
        /// Kept in the high two bits as they appear in the octet (0x00, 0x40, 0x80, 0xC0), not as
        /// 0..3.
        /// </summary>
        readonly byte _value;
    }
}
