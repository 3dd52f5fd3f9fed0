namespace Lanrotor.Common
{
    using System;
    using System.Collections.Generic;
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Validation;

    /// <summary>
    /// Provides support for enumerations.
    /// </summary>
    public sealed class EnumType
    {
        /// <summary>
        /// Transforms values of an enumeration into objects using a certain transform function.
        /// </summary>
        /// <typeparam name="T">The return type of the transformation function.</typeparam>
        /// <param name="type">The enumeration type.</param>
        /// <param name="transform">The transformation function.</param>
        /// <returns>The enumeration of the transformed objects.</returns>
        /// <exception cref="ArgumentNullException">type or transform are null.</exception>
        /// <exception cref="InvalidOperationException">type is not an enumeration.</exception>
        public static IEnumerable<T> Select<T>(Type type, Func<int, Enum, T> transform)
        {
            Contract.ArgumentNotNull(type, nameof(type));
            Contract.ArgumentNotNull(transform, nameof(transform));
            // This throws for non-enum types, which makes the IsEnum test below always true once
            // reached.
            Contract.IsTrue(type.IsEnum, () => new InvalidOperationException("type is not an enumeration."));

            if (type.IsEnum)
            {
                // GetEnumValues yields every defined value, so aliases sharing one number appear
                // once per name.
                foreach (var value in type.GetEnumValues())
                {
                    var enumValue = (Enum)value;
                    // Convert.ToInt32 throws OverflowException when the underlying value lies
                    // outside the int range.
                    yield return transform(Convert.ToInt32(value), enumValue);
                }
            }
        }

        /// <summary>
        /// Converts an integer to an enum entry.
        /// </summary>
        /// <typeparam name="T">The enum type.</typeparam>
        /// <param name="value">The integer value to convert.</param>
        /// <param name="default">The default value if the integer cannot be converted.</param>
        /// <returns>The specified integer as the enum entry.</returns>
        /// <exception cref="InvalidOperationException">T is not an enumeration.</exception>
        public static T ToEnumerationEntry<T>(int value, T @default = default(T)) where T : struct, IConvertible
        {
            Contract.IsTrue(typeof(T).IsEnum, () => new InvalidOperationException("type is not an enumeration."));

            try
            {
                // Enum.ToObject accepts numbers that match no defined member, so 99 becomes (T)99
                // rather than the default; the catch only covers conversion failures.
                return (T)Enum.ToObject(typeof(T), value);
            }
            catch
            {
                return @default;
            }
        }

        /// <summary>
        /// Converts a value of an enumeration to an integer.
        /// </summary>
        /// <typeparam name="T">The enumeration type.</typeparam>
        /// <param name="value">The value of the enumeration.</param>
        /// <returns>The converted enumeration value.</returns>
        /// <exception cref="InvalidOperationException">T is not an enumeration.</exception>
        public static int ToInteger<T>(T value) where T : struct, IConvertible
        {
            Contract.IsTrue(typeof(T).IsEnum, () => new InvalidOperationException("The type T is not an enumeration."));
            // Convert.ToInt32 throws OverflowException when the enum's underlying value lies
            // outside the int range, for example a uint member above 2147483647.
            return Convert.ToInt32(value);
        }

        /// <summary>
        /// Parses the given value and tries to convert it to the specified enumeration.
        /// </summary>
        /// <typeparam name="T">The enumeration type.</typeparam>
        /// <param name="value">The value which is to parse.</param>
        /// <param name="ignoreCase">If true, the value parsing will be case insensitive.</param>
        /// <param name="default">The default value if the conversion failed.</param>
        /// <returns>The converted enumeration value.</returns>
        /// <exception cref="InvalidOperationException">T is not an enumeration.</exception>
        public static T Parse<T>(string value, bool ignoreCase = false, T @default = default(T)) where T : struct, IConvertible
        {
            Contract.IsTrue(typeof(T).IsEnum, () => new InvalidOperationException("The type T is not an enumeration."));

            // Different to Enum.Parse, we are using Enum.TryParse which will not throw.
            // However, we need to surpress the out var parameter of TryParse...
            T enumValue = default(T);

            // If the parsing fails, the given default value will be returned.
            if (Enum.TryParse(value, ignoreCase, out enumValue))
            {
                return enumValue;
            }

            return @default;
        }

        /// <summary>
        /// A type-safe version of Enum.TryParse. Converts the string representation of the name or numeric value
        /// of one or more enumerated constants to an equivalent enumerated object. The operation is
        /// case-sensitive. The return value indicates whether the conversion was successful.
        /// </summary>
        /// <typeparam name="T">The enumeration type.</typeparam>
        /// <param name="value">
        /// The string representation of the enumeration name or underlying value to convert.
        /// </param>
        /// <param name="result">
        /// When this method returns, result contains an object of type T whose value is
        /// represented by value if the parse operation succeeds. If the parse operation
        /// fails, result contains the default value of the underlying type of T. Note
        /// that this value need not be a member of the T enumeration. This parameter is
        /// passed uninitialized.
        /// </param>
        /// <returns>
        /// true if the value parameter was converted successfully; otherwise, false.
        /// </returns>
        /// <exception cref="ArgumentException">T is not an enumeration.</exception>
        public static bool TryParse<T>(string value, out T result) where T : struct, IConvertible
        {
            // T is not checked here; Enum.TryParse throws ArgumentException when T is not an enum.
            return Enum.TryParse(value, out result);
        }

        /// <summary>
        /// A type-safe version of Enum.TryParse. Converts the string representation of the name or numeric value
        /// of one or more enumerated constants to an equivalent enumerated object. A parameter specifies
        /// whether the operation is case-sensitive. The return value indicates whether the conversion
        /// was successful.
        /// </summary>
        /// <typeparam name="T">The enumeration type.</typeparam>
        /// <param name="value">
        /// The string representation of the enumeration name or underlying value to convert.
        /// </param>
        /// <param name="ignoreCase">
        /// true to ignore case; false to regard case.
        /// </param>
        /// <param name="result">
        /// When this method returns, result contains an object of type T whose value is
        /// represented by value if the parse operation succeeds. If the parse operation
        /// fails, result contains the default value of the underlying type of T. Note
        /// that this value need not be a member of the T enumeration. This parameter is
        /// passed uninitialized.
        /// </param>
        /// <returns>
        /// true if the value parameter was converted successfully; otherwise, false.
        /// </returns>
        /// <exception cref="ArgumentException">T is not an enumeration.</exception>
        public static bool TryParse<T>(string value, bool ignoreCase, out T result) where T : struct, IConvertible
        {
            return Enum.TryParse(value, ignoreCase, out result);
        }

        /// <summary>
        /// Parses the given description and tries to convert it to the specified enumeration.
        /// </summary>
        /// <typeparam name="T">The enumeration type.</typeparam>
        /// <param name="descriptionValue">The description which is to parse.</param>
        /// <param name="default">The default value if the conversion failed.</param>
        /// <returns>The converted enumeration value.</returns>
        /// <exception cref="InvalidOperationException">T is not an enumeration.</exception>
        public static T ParseFromDescription<T>(string descriptionValue, T @default = default(T)) where T : struct, IConvertible
        {
            Contract.IsTrue(typeof(T).IsEnum, () => new InvalidOperationException("The type T is not an enumeration."));

            // The first member whose description matches wins, so duplicate descriptions always
            // resolve to the value listed first.
            foreach (Enum enumValue in typeof(T).GetEnumValues())
            {
                // This comparison is ordinal and case-sensitive; a null descriptionValue only
                // matches a member whose GetDescription returns null.
                if (enumValue.GetDescription() == descriptionValue)
                {
                    return (T)Enum.ToObject(typeof(T), enumValue);
                }
            }

            return @default;
        }

        /// <summary>
        /// Parses the given description and tries to convert it to the specified enumeration.
        /// </summary>
        /// <typeparam name="T">The enumeration type.</typeparam>
        /// <param name="descriptionValue">The description which is to parse.</param>
        /// <param name="ignoreCase">If true, the value parsing will be case insensitive.</param>
        /// <param name="default">The default value if the conversion failed.</param>
        /// <returns>The converted enumeration value.</returns>
        /// <exception cref="InvalidOperationException">T is not an enumeration.</exception>
        public static T ParseFromDescription<T>(string descriptionValue, bool ignoreCase, T @default = default(T)) where T : struct, IConvertible
        {
            // The enum check runs only in the case-insensitive branch; the other branch gets it
            // from the overload it calls.
            if (ignoreCase)
            {
                Contract.IsTrue(typeof(T).IsEnum, () => new InvalidOperationException("The type T is not an enumeration."));

                foreach (Enum enumValue in typeof(T).GetEnumValues())
                {
                    var enumDescription = enumValue.GetDescription();

                    // string.Compare with true ignores case using the current culture, so results
                    // can differ between machines.
                    if (string.Compare(enumDescription, descriptionValue, /*ignoreCase:*/ true) == 0)
                    {
                        return (T)Enum.ToObject(typeof(T), enumValue);
                    }
                }

                return @default;
            }
            else
            {
                return ParseFromDescription<T>(descriptionValue, @default);
            }
        }

        /// <summary>
        /// Parses the given description and tries to convert it to the specified enumeration.
        /// </summary>
        /// <typeparam name="T">The enumeration type.</typeparam>
        /// <param name="descriptionName">The name of the description.</param>
        /// <param name="descriptionValue">The description which is to parse.</param>
        /// <param name="default">The default value if the conversion failed.</param>
        /// <returns>The converted enumeration value.</returns>
        /// <exception cref="InvalidOperationException">T is not an enumeration.</exception>
        public static T ParseFromDescription<T>(string descriptionName, string descriptionValue, T @default = default(T)) where T : struct, IConvertible
        {
            Contract.IsTrue(typeof(T).IsEnum, () => new InvalidOperationException("The type T is not an enumeration."));

            // Matching uses the description selected by descriptionName, so members without that
            // name are compared by whatever GetDescription returns for them.
            foreach (Enum enumValue in typeof(T).GetEnumValues())
            {
                if (enumValue.GetDescription(descriptionName) == descriptionValue)
                {
                    return (T)Enum.ToObject(typeof(T), enumValue);
                }
            }

            return @default;
        }

        /// <summary>
        /// Parses the given description and tries to convert it to the specified enumeration.
        /// </summary>
        /// <typeparam name="T">The enumeration type.</typeparam>
        /// <param name="descriptionName">The name of the description.</param>
        /// <param name="descriptionValue">The description which is to parse.</param>
        /// <param name="ignoreCase">If true, the value parsing will be case insensitive.</param>
        /// <param name="default">The default value if the conversion failed.</param>
        /// <returns>The converted enumeration value.</returns>
        /// <exception cref="InvalidOperationException">T is not an enumeration.</exception>
        public static T ParseFromDescription<T>(string descriptionName, string descriptionValue, bool ignoreCase, T @default = default(T)) where T : struct, IConvertible
        {
            if (ignoreCase)
            {
                Contract.IsTrue(typeof(T).IsEnum, () => new InvalidOperationException("The type T is not an enumeration."));

                foreach (Enum enumValue in typeof(T).GetEnumValues())
                {
                    var enumDescription = enumValue.GetDescription(descriptionName);

                    // Uses the current culture like the unnamed overload; the first match in
                    // declaration order is returned.
                    if (string.Compare(enumDescription, descriptionValue, /*ignoreCase:*/ true) == 0)
                    {
                        return (T)Enum.ToObject(typeof(T), enumValue);
                    }
                }

                return @default;
            }
            else
            {
                return ParseFromDescription<T>(descriptionName, descriptionValue, @default);
            }
        }
    }
}
