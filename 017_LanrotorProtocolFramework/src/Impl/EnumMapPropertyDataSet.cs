using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Impl
{
	/// <summary>
	/// <see cref="IPropertyDataSet"/> that contains an enum map.
	/// This type implements <see cref="IPropertyDataSetVisitor{TState,TResult}"/> with <see cref="Property"/> as its state to compare with a passed <see cref="PropertyDataSet"/>.
	/// </summary>
	/// <seealso cref="IPropertyDataSet"/>
	internal struct EnumMapPropertyDataSet : IPropertyDataSet, IPropertyDataSetVisitor<Property, bool>
	{
		/// <summary>
		/// Holds the enum map items as an array, so later reads never enumerate the caller's
		/// sequence again.
		/// </summary>
		private readonly Tuple<int, string>[] _value;

		/// <summary>Initializes a new instance with the specified value.</summary>
		/// <param name="value">The value.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal EnumMapPropertyDataSet(IEnumerable<Tuple<int, string>> value) => _value = value.AsArray();

		/// <summary>
		/// Serves as the default hash function.
		/// </summary>
		/// <returns>A hash code for the current object.</returns>
		public override int GetHashCode() => _value.GetHashCode();

		/// <summary>
		/// Visits the specified visitor with the encapsulates value.
		/// </summary>
		/// <param name="visitor">The visitor.</param>
		/// <param name="property">The property.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		void IPropertyDataSet.Visit(IEntityPropertyVisitor visitor, Property property) => visitor.AddProperty(property, _value);

		/// <summary>
		/// Accepts the specified visitor with the encapsulated value.
		/// </summary>
		/// <typeparam name="TState">The type of the state.</typeparam>
		/// <typeparam name="TResult">The type of the result.</typeparam>
		/// <param name="visitor">The visitor.</param>
		/// <param name="property">The property.</param>
		/// <param name="state">The state.</param>
		/// <returns>The value returns from the visitor.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		TResult IPropertyDataSet.Accept<TState, TResult>(IPropertyDataSetVisitor<TState, TResult> visitor, Property property, TState state) => visitor.Visit(property, _value, state);

		/// <summary>
		/// Double dispatch: the other set calls back into this instance with its own typed value.
		/// Only the matching overload can return true, so sets of different kinds never compare
		/// equal.
		/// </summary>
		bool IPropertyDataSet.Equals(Property property, PropertyDataSet other) => other.Accept(this, property);

		#region IPropertyDataSetVisitor<Property, bool> implementation

		/// <summary>
		/// The overloads that return false here cover every value kind except an enum map, and none
		/// of them can equal one.
		/// </summary>
		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, bool value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, int value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, long value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, float value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, double value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, string value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, byte[] value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, IEnumerable<byte> value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, IEnumerable<string> value, Property state) => false;

		/// <summary>
		/// Both the property and the items must match. SequenceEqual compares position by position,
		/// so order counts: [(1,"a"),(2,"b")] does not equal [(2,"b"),(1,"a")]. Two empty maps with
		/// the same property are equal.
		/// </summary>
		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, IEnumerable<Tuple<int, string>> value, Property state)
			=> property == state && _value.SequenceEqual(value, Comparer);

		#endregion

		/// <summary>Gets the equality comparer for enum map item values.</summary>
		/// <value>The comparer.</value>
		public static readonly IEqualityComparer<Tuple<int, string>> Comparer = new Lanrotor.Common.EqualityComparer<Tuple<int, string>>((x, y) => x.Item1.Equals(y.Item1) && x.Item2.Equals(y.Item2));
	}
}
