using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Impl
{
	/// <summary>
	/// <see cref="IPropertyDataSet"/> that contains enum.
	/// This type implements <see cref="IPropertyDataSetVisitor{TState,TResult}"/> with <see cref="Property"/> as its state to compare with a passed <see cref="PropertyDataSet"/>.
	/// </summary>
	/// <seealso cref="IPropertyDataSet"/>
	internal struct EnumPropertyDataSet : IPropertyDataSet, IPropertyDataSetVisitor<Property, bool>
	{
		/// <summary>
		/// Holds the enum names as an array, so later reads never enumerate the caller's sequence
		/// again.
		/// </summary>
		private readonly string[] _value;

		/// <summary>Initializes a new instance with the specified value.</summary>
		/// <param name="value">The value.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal EnumPropertyDataSet(IEnumerable<string> value) => _value = value.AsArray();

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
		/// Double dispatch: the other set calls back with its typed value, and only the
		/// IEnumerable&lt;string&gt; overload can return true. An enum map with the same texts is
		/// still not equal.
		/// </summary>
		bool IPropertyDataSet.Equals(Property property, PropertyDataSet other) => other.Accept(this, property);

		#region IPropertyDataSetVisitor<Property, bool> implementation

		/// <summary>
		/// The overloads that return false here cover every value kind except a string sequence.
		/// </summary>
		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, bool value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, int value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, long value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, float value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, double value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, string value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, byte[] value, Property state) => false;

		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, IEnumerable<byte> value, Property state) => false;

		/// <summary>
		/// The property must match, and so must the names in the same order. ["x","y"] does not
		/// equal ["y","x"]. Two empty lists with the same property are equal.
		/// </summary>
		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, IEnumerable<string> value, Property state) => property == state && value.SequenceEqual(_value);

		/// <summary>
		/// An enum map never equals a plain enum, even when its texts match these names.
		/// </summary>
		bool IPropertyDataSetVisitor<Property, bool>.Visit(Property property, IEnumerable<System.Tuple<int, string>> value, Property state) => false;

		#endregion
	}
}
