using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Impl
{
	/// <summary>
	/// <see cref="IPropertyDataSet"/> that contains an <see cref="int"/> value.
	/// This type implements <see cref="IPropertyDataSetVisitor{TState,TResult}"/> with <see cref="Property"/> as its state to compare with a passed <see cref="PropertyDataSet"/>.
	/// </summary>
	/// <seealso cref="IPropertyDataSet"/>
	internal struct Int32PropertyDataSet : IPropertyDataSet, IPropertyDataSetVisitor<Property, bool>
	{
		/// <summary>
		/// Held as an int. The entity visitor receives it widened to long, but comparisons keep the
		/// int type.
		/// </summary>
		private readonly int _value;

		/// <summary>Initializes a new instance with the specified value.</summary>
		/// <param name="value">The value.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal Int32PropertyDataSet(int value) => _value = value;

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
		/// Accept passes the value as int, so only the int overload can match. An Int64 set holding
		/// the same number compares unequal: 5 versus 5L gives false.
		/// </summary>
		bool IPropertyDataSet.Equals(Property property, PropertyDataSet other) => other.Accept(this, property);

		#region IPropertyDataSetVisitor<Property, bool> implementation

		/// <summary>
		/// The overloads that return false here cover every value kind except int. There is no
		/// cross-type numeric comparison.
		/// </summary>
		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, bool value, Property state) => false;

		/// <summary>
		/// Both the property and the exact int value must match.
		/// </summary>
		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, int value, Property state) => property == state && _value.Equals(value);

		/// <summary>
		/// A long is never equal to this set, even when its value fits in an int.
		/// </summary>
		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, long value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, float value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, double value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, string value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, byte[] value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, IEnumerable<byte> value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, IEnumerable<string> value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, IEnumerable<Tuple<int, string>> value, Property state) => false;

		#endregion
	}
}
