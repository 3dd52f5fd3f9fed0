/*
 * Wraps each AddProperty overload in a guard that forwards the value only when property shares a
 * bit with the required mask. Entities can then pass their whole required mask to every call and
 * let the guard drop unwanted properties. The int and float overloads have no exact match on
 * IEntityPropertyVisitor, so C# implicit conversion widens their values to long and double.
 */
namespace Lanrotor.Protocol.Drivers.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using Lanrotor.Protocol.Drivers;


    public static class EntityPropertyVisitorExtension
    {
        #region Methods

        /// <summary>
        /// Example: required Value|ValueMin (0x2400) with property ValueMax (0x0800) gives 0 and
        /// nothing is added; with property Value (0x2000) the string is forwarded. A property of
        /// None is never forwarded.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddPropertyIfRequired(this IEntityPropertyVisitor t, Property required, Property property, string value)
        {
            if ((required & property) != 0)
            {
                t.AddProperty(property, value);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddPropertyIfRequired(this IEntityPropertyVisitor t, Property required, Property property, bool value)
        {
            if ((required & property) != 0)
            {
                t.AddProperty(property, value);
            }
        }

        /// <summary>
        /// Binds to the long overload because the visitor has no int overload; every int value
        /// converts without change.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddPropertyIfRequired(this IEntityPropertyVisitor t, Property required, Property property, int value)
        {
            if ((required & property) != 0)
            {
                t.AddProperty(property, value);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddPropertyIfRequired(this IEntityPropertyVisitor t, Property required, Property property, long value)
        {
            if ((required & property) != 0)
            {
                t.AddProperty(property, value);
            }
        }

        /// <summary>
        /// Binds to the double overload; every float converts to double exactly.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddPropertyIfRequired(this IEntityPropertyVisitor t, Property required, Property property, float value)
        {
            if ((required & property) != 0)
            {
                t.AddProperty(property, value);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddPropertyIfRequired(this IEntityPropertyVisitor t, Property required, Property property, double value)
        {
            if ((required & property) != 0)
            {
                t.AddProperty(property, value);
            }
        }

        /// <summary>
        /// The array reference is passed on as it is, null included, whenever the flag matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddPropertyIfRequired(this IEntityPropertyVisitor t, Property required, Property property, byte[] value)
        {
            if ((required & property) != 0)
            {
                t.AddProperty(property, value);
            }
        }

        /// <summary>
        /// The sequence is handed over without being enumerated here.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddPropertyIfRequired(this IEntityPropertyVisitor t, Property required, Property property, IEnumerable<string> enumeration)
        {
            if ((required & property) != 0)
            {
                t.AddProperty(property, enumeration);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void AddPropertyIfRequired(this IEntityPropertyVisitor t, Property required, Property property, IEnumerable<Tuple<int, string>> enumeration)
        {
            if ((required & property) != 0)
            {
                t.AddProperty(property, enumeration);
            }
        }
        #endregion
    }
}
