using System;
using System.Resources;

namespace Ember.Ber
{
    /// <summary>
    /// An Application or Context-Specific tag wrapper; two values are equal when tag class and
    /// number match, whether or not a name was registered.
    /// </summary>
    public struct ApplicationType:
        IType,
        IEquatable<ApplicationType>
    {
        public ApplicationType(int value)
        {
            _tag = new Tag(Class.Application, value);
        }

        public ApplicationType(int value, string name):
            this(value)
        {
            // Runs after this(value), so the value being registered already carries its tag.
            ApplicationTypeRegistrar.Register(this, name);
        }

        internal ApplicationType(Tag tag)
        {
            _tag = tag;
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
        /// Gets a value indicating whether the BER type is type switched with a Context-Specific
        /// tag as its first.
        /// </summary>
        public bool IsContextSpecific
        {
            get
            {
                return _tag.Class == Class.ContextSpecific;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the BER type is type switched with an Application-
        /// Specific tag as its first.
        /// </summary>
        public bool IsApplicationSpecific
        {
            get
            {
                return _tag.Class == Class.Application;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the BER type is type switched with a Private-Use
        /// Specific tag as its first.
        /// </summary>
        public bool IsPrivate
        {
            get
            {
                return _tag.Class == Class.Private;
            }
        }

        /// <summary>
        /// Uses the internal Tag constructor because the public constructors always produce the
        /// Application class.
        /// </summary>
        public static ApplicationType CreateContextSpecificType(int number)
        {
            return new ApplicationType(new Tag(Class.ContextSpecific, number));
        }

        public static ApplicationType CreateContextSpecificType(int number, string name)
        {
            ApplicationType result = CreateContextSpecificType(number);

            ApplicationTypeRegistrar.Register(result, name);

            return result;
        }

        public override bool Equals(object obj)
        {
            Type t = GetType();

            // The exact type check turns away null and other boxed types, so the unboxing cast
            // cannot fail.
            return obj != null && obj.GetType() == t && Equals((ApplicationType)obj);
        }

        public override string ToString()
        {
            string name = string.Empty;

            // Falls back to a generic name when no name is registered.
            if (ApplicationTypeRegistrar.TryGetTypeName(this, out name))
            {
                return name;
            }

            // Number 5 gives "A-5" whatever the tag class.
            return string.Format("A-{0}", _tag.Number);
        }

        public override int GetHashCode()
        {
            return _tag.GetHashCode();
        }

        public static bool operator==(ApplicationType x, ApplicationType y)
        {
            return x.Equals(y);
        }

        public static bool operator!=(ApplicationType x, ApplicationType y)
        {
            return !x.Equals(y);
        }

        Tag IType.Tag
        {
            get
            {
                return _tag;
            }
        }

        public bool Equals(ApplicationType other)
        {
            // Compares only the class byte and the tag number.
            return (other._tag.Class.Value == _tag.Class.Value && other._tag.Number == _tag.Number);
        }

        readonly Tag _tag;
    }
}
