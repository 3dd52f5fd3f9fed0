/*
 * Pairs a non-negative number with a name that must be non-blank, contain no slash and not begin
 * with a digit, and the public constructor enforces these rules. Equals and GetHashCode combine
 * both fields, while the mixed operators compare only the name, or only the number, against a
 * plain value. Both fields are serialized as data members named Number and Name.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System;
    using System.Runtime.Serialization;
    using Lanrotor.Common.Extensions;

    [DataContract]
    public struct Identifier : IEquatable<Identifier>
    {
        /// <summary>
        /// Built through the private constructor, so it skips validation: number -1 and an empty
        /// name, a value the public constructor would reject.
        /// </summary>
        public static readonly Identifier Invalid = new Identifier(-1);

        [DataMember(Name = "Number")]
        private readonly int _number;

        [DataMember(Name = "Name")]
        private readonly string _name;

        public Identifier(int number, string name)
        {
            _number = number;
            _name = name;

            if (number < 0)
            {
                throw new ArgumentOutOfRangeException("number", "The number must not be negative");
            }

            // A leading digit is refused along with any slash, so "2nd" throws while "Gain2" is
            // accepted.
            if (!name.IsVisible() || name.IndexOf('/') > -1 || char.IsDigit(name[0]))
            {
                throw new ArgumentException(string.Format("The identifier name must not be empty or null, it must not contain the / character and must not start with a number. Value is {0}", name), "name");
            }
        }

        private Identifier(int number)
        {
            _number = number;
            _name = string.Empty;
        }

        public int Number
        {
            get
            {
                return _number;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public static bool operator ==(Identifier x, Identifier y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(Identifier x, Identifier y)
        {
            return !x.Equals(y);
        }

        /// <summary>
        /// Only the name is compared, so an Identifier with number 3 and name "Gain" equals "Gain"
        /// whatever its number; the int overloads below likewise ignore the name.
        /// </summary>
        public static bool operator ==(Identifier x, string name)
        {
            return x.Name == name;
        }

        public static bool operator !=(Identifier x, string name)
        {
            return x.Name != name;
        }

        public static bool operator ==(Identifier x, int number)
        {
            return x.Number == number;
        }

        public static bool operator !=(Identifier x, int number)
        {
            return !(x.Number == number);
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", _number, _name);
        }

        public override bool Equals(object obj)
        {
            // Any other runtime type, or null, yields false before the unboxing cast is attempted.
            return obj != null
                && obj.GetType() == GetType()
                && Equals((Identifier)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the number and name together with XOR, consistent with Equals, which also
            // requires both fields to match.
            return _number.GetHashCode() ^ _name.GetHashCode();
        }

        public bool Equals(Identifier other)
        {
            return _number == other._number && _name == other._name;
        }
    }
}
