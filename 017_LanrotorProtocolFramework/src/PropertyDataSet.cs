/*
 * Pairs a Property tag with a typed value holder, so one class can carry booleans, strings,
 * integers, floating-point numbers, byte arrays and enumeration lists. The private constructor
 * leaves the Create overloads as the only way to build one, and each overload picks the holder for
 * its argument type. Consumers read the value through Accept, which hands the holder a visitor
 * together with the tag. Visit forwards to an entity visitor only for tags in a required mask.
 */
namespace Lanrotor.Protocol.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Common;
    using Common.Extensions;
    using Drivers;
    using Impl;
    using CanBeNull = JetBrains.Annotations.CanBeNullAttribute;
    using ItemCanBeNull = JetBrains.Annotations.ItemCanBeNullAttribute;

    public sealed class PropertyDataSet : IEquatable<PropertyDataSet>
    {
        private readonly Property _property;
        private readonly IPropertyDataSet _value;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static PropertyDataSet Create(Property property, bool value)
        {
            return new PropertyDataSet(property, new BoolPropertyDataSet(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static PropertyDataSet Create(Property property, [CanBeNull] string value)
        {
            return new PropertyDataSet(property, new StringPropertyDataSet(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static PropertyDataSet Create(Property property, int value)
        {
            return new PropertyDataSet(property, new Int32PropertyDataSet(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static PropertyDataSet Create(Property property, long value)
        {
            return new PropertyDataSet(property, new Int64PropertyDataSet(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static PropertyDataSet Create(Property property, float value)
        {
            return new PropertyDataSet(property, new SinglePropertyDataSet(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static PropertyDataSet Create(Property property, double value)
        {
            return new PropertyDataSet(property, new DoublePropertyDataSet(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static PropertyDataSet Create(Property property, [NotNull, ItemCanBeNull] byte[] value)
        {
            return new PropertyDataSet(property, new ByteArrayPropertyDataSet(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static PropertyDataSet Create(Property property, [NotNull, ItemCanBeNull] IEnumerable<string> value)
        {
            // A string sequence and a string array both become an enumeration holder, not a string
            // holder.
            return new PropertyDataSet(property, new EnumPropertyDataSet(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static PropertyDataSet Create(Property property, [NotNull, ItemCanBeNull] string[] value)
        {
            return new PropertyDataSet(property, new EnumPropertyDataSet(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static PropertyDataSet Create(Property property, [NotNull, ItemCanBeNull] IEnumerable<Tuple<int, string>> value)
        {
            // Each tuple pairs an integer with a string, the same shape that Create<TEnum>()
            // builds from an enum's index and description.
            return new PropertyDataSet(property, new EnumMapPropertyDataSet(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static PropertyDataSet Create<TEnum>(Property property, TEnum value)
            where TEnum : struct, IConvertible
        {
            // The enum is stored as its integer value in an Int32 holder, so visitors see a number
            // and not the enum type; the tag is the one passed in.
            return new PropertyDataSet(property, new Int32PropertyDataSet(EnumType.ToInteger(value)));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static PropertyDataSet Create<TEnum>()
            where TEnum : struct, IConvertible
        {
            // Maps each enum entry to its index and its description, and always tags the result as
            // Property.ValueEnumeration.
            var enums = EnumType.Select(typeof(TEnum), (int index, Enum entry) => Tuple.Create(index, entry.GetDescription())).ToArray();
            return new PropertyDataSet(Property.ValueEnumeration, new EnumMapPropertyDataSet(enums));
        }

        public Property Property
        {
            get { return _property; }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TResult Accept<TState, TResult>(IPropertyDataSetVisitor<TState, TResult> visitor, TState state)
        {
            // The holder gets the tag as well, so a visitor can tell which Property the value
            // belongs to.
            return _value.Accept(visitor, _property, state);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void Visit(IEntityPropertyVisitor visitor, Property required)
        {
            // Forwarded when the tag shares any bit with the mask: a tag of value 0x4 passes with
            // required 0x6 and is skipped with required 0x2, and a zero mask skips everything.
            if ((_property & required) != default(Property))
            {
                _value.Visit(visitor, _property);
            }
        }

        public override bool Equals(object obj)
        {
            // Only an object of exactly this runtime type reaches the typed Equals; anything else,
            // null included, compares unequal.
            return obj != null && obj.GetType() == GetType() && Equals((PropertyDataSet)obj);
        }

        public override int GetHashCode()
        {
            // Combines the tag and the holder hash by bitwise OR; for example, a tag of 0x4 and a
            // holder hash of 0x10 give 0x14.
            return ((int)_property | _value.GetHashCode());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private PropertyDataSet(Property property, [NotNull] IPropertyDataSet value)
        {
            _property = property;
            _value = value;
        }

        public bool Equals(PropertyDataSet other)
        {
            // Comparison is delegated to the holder, which receives this instance's tag and the
            // other data set and decides equality.
            return _value.Equals(_property, other);
        }
    }
}
