/*
 * Typed readers over IReadOnlySettings that turn a stored Variant into a string, number, bool or
 * enum, using a caller default when nothing usable is stored. Single-value overloads fetch one
 * Variant and branch on it. String overloads ask StringExtension.IsVisible, numeric and bool
 * overloads test for VariantType.Void, and enum overloads parse names before falling back to
 * integers. Vector overloads convert every element and return an eagerly built array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Types;
using Lanrotor.Common;

namespace Lanrotor.Protocol.Extensions
{
    public static class ReadOnlySettingsExtension
    {
        public static string GetSingleOption(this IReadOnlySettings settings, string name, string @default)
        {
            var value = settings.GetSingleOption(name).AsString();
            return StringExtension.IsVisible(value) ? value : @default;
        }

        /// <summary>
        /// Same rule as the plain string reader, but the value comes from GetSingleOptionDecrypted.
        /// </summary>
        public static string GetSingleOptionDecrypted(this IReadOnlySettings settings, string name, string @default)
        {
            var value = settings.GetSingleOptionDecrypted(name).AsString();
            return StringExtension.IsVisible(value) ? value : @default;
        }

        public static float GetSingleOption(this IReadOnlySettings settings, string name, float @default)
        {
            var value = settings.GetSingleOption(name);
            return value.Type == VariantType.Void ? @default : value.AsSingle();
        }

        public static double GetSingleOption(this IReadOnlySettings settings, string name, double @default)
        {
            var value = settings.GetSingleOption(name);
            return value.Type == VariantType.Void ? @default : value.AsDouble();
        }

        public static long GetSingleOption(this IReadOnlySettings settings, string name, long @default)
        {
            var value = settings.GetSingleOption(name);
            return value.Type == VariantType.Void ? @default : value.AsInt64();
        }

        public static int GetSingleOption(this IReadOnlySettings settings, string name, int @default)
        {
            var value = settings.GetSingleOption(name);
            return value.Type == VariantType.Void ? @default : value.AsInt32();
        }

        public static short GetSingleOption(this IReadOnlySettings settings, string name, short @default)
        {
            var value = settings.GetSingleOption(name);
            return value.Type == VariantType.Void ? @default : value.AsInt16();
        }

        public static bool GetSingleOption(this IReadOnlySettings settings, string name, bool @default)
        {
            var value = settings.GetSingleOption(name);
            return value.Type == VariantType.Void ? @default : value.AsBool();
        }

        public static TEnum GetSingleOption<TEnum>(this IReadOnlySettings settings, string name, TEnum @default)
            where TEnum: struct, IConvertible
        {
            var value = settings.GetSingleOption(name);

            if(value.Type == VariantType.String)
            {
                var evaluated = default(TEnum);

                // Example with AppendMode: the string "append" parses to AppendMode.Append. A
                // string that names no member is retried as AsInt32 of the same value before
                // mapping.
                return Enum.TryParse(value.AsString(), true, out evaluated)
                    ? evaluated
                    : EnumType.ToEnumerationEntry(value.AsInt32(), default(TEnum));
            }
            else if(value.Type == VariantType.Void)
            {
                return @default;
            }
            else
            {
                return EnumType.ToEnumerationEntry(value.AsInt32(), default(TEnum));
            }
        }

        /// <summary>
        /// Converts each element with AsString and calls ToArray, so the sequence is built once at
        /// call time instead of re-reading settings on each enumeration.
        /// </summary>
        public static IEnumerable<string> GetVectorOption(this IReadOnlySettings settings, string name, string @default)
        {
            return settings.GetVectorOption(name).Select(value => value.AsString()).ToArray();
        }

        public static IEnumerable<long> GetVectorOption(this IReadOnlySettings settings, string name, long @default)
        {
            return settings.GetVectorOption(name).Select(value => value.AsInt64()).ToArray();
        }

        public static IEnumerable<int> GetVectorOption(this IReadOnlySettings settings, string name, int @default)
        {
            return settings.GetVectorOption(name).Select(value => value.AsInt32()).ToArray();
        }

        public static IEnumerable<short> GetVectorOption(this IReadOnlySettings settings, string name, short @default)
        {
            return settings.GetVectorOption(name).Select(value => value.AsInt16()).ToArray();
        }

        public static IEnumerable<float> GetVectorOption(this IReadOnlySettings settings, string name, float @default)
        {
            return settings.GetVectorOption(name).Select(value => value.AsSingle()).ToArray();
        }

        public static IEnumerable<double> GetVectorOption(this IReadOnlySettings settings, string name, double @default)
        {
            return settings.GetVectorOption(name).Select(value => value.AsDouble()).ToArray();
        }

        public static IEnumerable<bool> GetVectorOption(this IReadOnlySettings settings, string name, bool @default)
        {
            return settings.GetVectorOption(name).Select(value => value.AsBool()).ToArray();
        }

        public static IEnumerable<TEnum> GetVectorOption<TEnum>(this IReadOnlySettings settings, string name, TEnum @default)
            where TEnum: struct, IConvertible
        {
            // Applies the single enum reader's three-way rule to each element, so a Void element
            // becomes @default while the others are parsed or mapped.
            Func<Variant, TEnum> transform = (value) =>
            {
                if(value.Type == VariantType.String)
                {
                    var evaluated = default(TEnum);

                    return Enum.TryParse(value.AsString(), true, out evaluated)
                        ? evaluated
                        : EnumType.ToEnumerationEntry(value.AsInt32(), default(TEnum));
                }
                else if(value.Type == VariantType.Void)
                {
                    return @default;
                }
                else
                {
                    return EnumType.ToEnumerationEntry(value.AsInt32(), default(TEnum));
                }
            };

            return settings.GetVectorOption(name).Select(value => transform(value)).ToArray();
        }
    }
}
