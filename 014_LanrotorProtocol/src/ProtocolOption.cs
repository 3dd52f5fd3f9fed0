/*
 * Describes one configurable protocol option: its name, its kind, its flags, a default held as
 * text, a numeric range, enum value names and a pattern. The static factories fill in the fields
 * that suit each kind. The list factories add OptionFlags.List to the caller's flags.
 * ToVariantFromString turns stored text back into a typed Variant according to Type. String
 * options created with IsEncrypted keep their default encrypted, and passing decrypt as true
 * reverses that on read.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;
using System.Security.Authentication.ExtendedProtection;
using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Types;
using Lanrotor.Protocol.Extensions;

namespace Lanrotor.Protocol
{
    [DataContract]
    public sealed class ProtocolOption
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public OptionType Type { get; set; }

        [DataMember]
        public OptionFlags Flags { get; set; }

        /// <summary>
        /// Always text, whatever Type is. Numeric and bool factories store value.ToString().
        /// </summary>
        [DataMember]
        public string Default { get; set; }

        /// <summary>
        /// Set only by the Int and Single factories, including their list forms. Other factories
        /// leave this and Maximum at zero.
        /// </summary>
        [DataMember]
        public double Minimum { get; set; }

        [DataMember]
        public double Maximum { get; set; }

        /// <summary>
        /// Set only by the enum factories and null otherwise. An enum option's index is read
        /// against this array.
        /// </summary>
        [DataMember]
        public string[] Values { get; set; }

        [DataMember]
        public string Regex { get; set; }

        /// <summary>
        /// Un-typing - Convert a string that represents a ProtocolOption into an actual Typed Variant.
        /// </summary>
        public Variant ToVariantFromString(string valueAsString, bool decrypt = false)
        {
            // Uses this option's Type and Values.
            return ToVariantFromString(this, valueAsString, decrypt);
        }

        /// <summary>
        /// Un-typing - Convert a string that represents a ProtocolOption into an actual Typed Variant.
        /// </summary>
        public static Variant ToVariantFromString(ProtocolOption option, string valueAsString, bool decrypt = false)
        {
            OptionType cType = option.Type;
            switch (cType)
            {
                case OptionType.Bool:
                    // Any text other than "false" (in any case) or "0" is true. For example,
                    // "False" gives false, "0" gives false, and "yes" or "" gives true. A null
                    // string throws.
                    return new Variant(valueAsString.ToLower() != bool.FalseString.ToLower() && valueAsString != "0");

                case OptionType.Enum:
                    long num = 0;
                    // A whole number from 0 to Values.Length - 1 is turned into that name. With
                    // Values {"A","B","C"}, "1" gives "B". "3", "-1" and "B" are returned
                    // unchanged. A null Values throws here only when the number is at least 0.
                    if (long.TryParse(valueAsString, out num) && (num > -1 && num < option.Values.Length))
                    {
                        return new Variant(option.Values[num]);
                    }
                    return new Variant(valueAsString);

                case OptionType.Long:
                    // NumberStyles.Any accepts signs, thousands separators, currency symbols and
                    // exponents.
                    return new Variant(StringConverter.ToLong(valueAsString, 0, NumberStyles.Any));

                case OptionType.Real:
                    // NumberStyles.Number does not allow exponent notation, unlike the Long case.
                    return new Variant(StringConverter.ToDouble(valueAsString, 0, NumberStyles.Number));

                case OptionType.String:
                case OptionType.Stream:
                // String, Stream and any other type are returned as text.
                default:
                    if (decrypt)
                    {
                        try
                        {
                            // The decrypted text is used only if IsVisible holds for it.
                            // Otherwise, or if decryption throws, the original string is returned,
                            // so text that was never encrypted passes through unchanged.
                            var decrypted = valueAsString.DecyptSingleOption();
                            if (decrypted.IsVisible())
                            {
                                return new Variant(decrypted);
                            }
                        }
                        catch { }
                    }

                    return new Variant(valueAsString);
            }
        }

        /// <summary>
        /// The value is stored as given, with no encryption, whatever flags are passed.
        /// </summary>
        public static ProtocolOption CreateFileStream(string name, string value, string description, OptionFlags flags = OptionFlags.None)
        {
            return new ProtocolOption
            {
                Name = name,
                Type = OptionType.Stream,
                Default = value,
                Description = description, Flags = flags
            };
        }

        public static ProtocolOption CreateString(string name, string value, string description, OptionFlags flags = OptionFlags.None)
        {
            // With IsEncrypted set, Default holds the encrypted text, so readers must pass decrypt
            // as true to get the plain value back.
            if (flags.HasFlag(OptionFlags.IsEncrypted))
            {
                value = value.EncyptSingleOption();
            }

            return new ProtocolOption
            {
                Name = name,
                Type = OptionType.String,
                Default = value,
                Description = description,
                Flags = flags
            };
        }

        /// <summary>
        /// Same as the overload above, but it also stores a pattern. The pattern is kept as given
        /// and is not checked against the value here.
        /// </summary>
        public static ProtocolOption CreateString(string name, string value, string regex, string description, OptionFlags flags = OptionFlags.None)
        {
            if (flags.HasFlag(OptionFlags.IsEncrypted))
            {
                value = value.EncyptSingleOption();
            }

            return new ProtocolOption
            {
                Name = name,
                Type = OptionType.String,
                Default = value,
                Description = description,
                Flags = flags,
                Regex = regex
            };
        }

        /// <summary>
        /// Stored as type Long. Left at their defaults, the bounds span the whole Int32 range and
        /// are widened to double.
        /// </summary>
        public static ProtocolOption CreateInt(string name, Int32 value, string description, Int32 min = Int32.MinValue, Int32 max = Int32.MaxValue, OptionFlags flags = OptionFlags.None)
        {
            return new ProtocolOption
            {
                Name = name,
                Type = OptionType.Long,
                Default = value.ToString(),
                Description = description,
                Flags = flags,
                Minimum = min,
                Maximum = max
            };
        }

        /// <summary>
        /// By default the bounds are the float extremes. Default comes from float.ToString, which
        /// uses the current culture.
        /// </summary>
        public static ProtocolOption CreateSingle(string name, float value, string description, float min = float.MinValue, float max = float.MaxValue, OptionFlags flags = OptionFlags.None)
        {
            return new ProtocolOption
            {
                Name = name,
                Type = OptionType.Real,
                Default = value.ToString(),
                Description = description,
                Flags = flags,
                Minimum = min,
                Maximum = max
            };
        }

        /// <summary>
        /// bool.ToString gives "True" or "False", which the Bool case of ToVariantFromString reads
        /// back by comparing without regard to case.
        /// </summary>
        public static ProtocolOption CreateBool(string name, bool value, string description, OptionFlags flags = OptionFlags.None)
        {
            return new ProtocolOption
            {
                Name = name,
                Type = OptionType.Bool,
                Default = value.ToString(),
                Description = description,
                Flags = flags
            };
        }

        /// <summary>
        /// For an enum, Values holds the names sorted by their underlying values, so an index read
        /// later picks from that order. Default is the name of the value. If T is not an enum,
        /// Values holds a single placeholder message.
        /// </summary>
        public static ProtocolOption CreateEnum<T>(string name, T value, string description, OptionFlags flags = OptionFlags.None) where T : struct, IConvertible
        {
            return new ProtocolOption
            {
                Name = name,
                Type = OptionType.Enum,
                Default = value.ToString(),
                Description = description,
                Flags = flags,
                Values = typeof(T).IsEnum ? typeof(T).GetEnumNames() : new[] { "Type is not an Enumeration" }
            };
        }

        // LIST


        public static ProtocolOption CreateFileStreamList(string name, string value, string description, OptionFlags flags = OptionFlags.None)
        {
            // Keeps the caller's flags and adds List.
            return new ProtocolOption
            {
                Name = name,
                Type = OptionType.Stream,
                Default = value,
                Flags = flags | OptionFlags.List,
                Description = description
            };
        }

        /// <summary>
        /// The value is stored as given, with no encryption, whatever flags are passed.
        /// </summary>
        public static ProtocolOption CreateStringList(string name, string value, string description, OptionFlags flags = OptionFlags.None)
        {
            return new ProtocolOption
            {
                Name = name,
                Type = OptionType.String,
                Default = value,
                Flags = flags | OptionFlags.List,
                Description = description
            };
        }

        /// <summary>
        /// Same bounds and Default as CreateInt, with List added.
        /// </summary>
        public static ProtocolOption CreateIntList(string name, int defaultValue, string description, int min = int.MinValue, int max = int.MaxValue, OptionFlags flags = OptionFlags.None)
        {
            return new ProtocolOption
            {
                Name = name,
                Type = OptionType.Long,
                Default = defaultValue.ToString(),
                Description = description,
                Flags = flags | OptionFlags.List,
                Minimum = min,
                Maximum = max
            };
        }

        public static ProtocolOption CreateSingleList(string name, float defaultValue, string description, float min = float.MinValue, float max = float.MaxValue, OptionFlags flags = OptionFlags.None)
        {
            return new ProtocolOption
            {
                Name = name,
                Type = OptionType.Real,
                Default = defaultValue.ToString(),
                Description = description,
                Flags = flags | OptionFlags.List,
                Minimum = min,
                Maximum = max
            };
        }

        public static ProtocolOption CreateBoolList(string name, bool defaultValue, string description, OptionFlags flags = OptionFlags.None)
        {
            return new ProtocolOption
            {
                Name = name,
                Type = OptionType.Bool,
                Default = defaultValue.ToString(),
                Flags = flags | OptionFlags.List,
                Description = description
            };
        }

        /// <summary>
        /// Builds Values the same way as CreateEnum, with List added.
        /// </summary>
        public static ProtocolOption CreateEnumList<TEnum>(string name, TEnum defaultValue, string description, OptionFlags flags = OptionFlags.None) where TEnum : struct, IConvertible
        {
            return new ProtocolOption
            {
                Name = name,
                Type = OptionType.Enum,
                Default = defaultValue.ToString(),
                Flags = flags | OptionFlags.List,
                Description = description,
                Values = typeof(TEnum).IsEnum ? typeof(TEnum).GetEnumNames() : new[] { "Type is not an Enumeration" }
            };
        }
    }
}
