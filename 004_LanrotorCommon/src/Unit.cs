/*
 * Unit<T> is an optional value: it holds a value only when one was given and it was not null, and
 * default(Unit<T>) is empty. The non-generic Unit supplies factories, fallbacks to a default
 * value, and a shared Ignore instance.
 */
using System;

namespace Lanrotor.Common
{
	public sealed class Unit
	{
		private static readonly Unit s_instance = new Unit();

		public static Unit Ignore => s_instance;

		/// <summary>
		/// Stores value into location and returns what was there before; the two steps are plain
		/// reads and writes, not one atomic operation.
		/// </summary>
		public static T GetAndSet<T>(ref T location, T value)
		{
			var old = location;
			location = value;
			return old;
		}

		public static T ValueOrDefault<T>(T? nullable, T @default = default(T)) where T : struct => nullable.GetValueOrDefault(@default);

		public static T ValueOrDefault<T>(Unit<T> unit, T @default = default(T))
		{
			if (!unit.HasValue)
				return @default;
			return unit.Value;
		}

		public static Unit<T> Create<T>(T value) => Unit<T>.Create(value);

		public static Unit<T> Create<T>(T? value) where T : struct
		{
			if (!value.HasValue)
				return Unit<T>.Default;
			return Unit<T>.Create(value.Value);
		}

		public static Unit<T> Default<T>() => Unit<T>.Default;

		private Unit() { }
	}

	public struct Unit<T>
	{
		internal static readonly Unit<T> Default = default(Unit<T>);

		private readonly bool _hasValue;
		private readonly T _value;

		public bool HasValue => _hasValue;

		public T Value
		{
			get
			{
				if (!_hasValue)
					throw new InvalidOperationException("The Unit has no value set");
				return _value;
			}
		}

		internal static Unit<T> Create(T value) => new Unit<T>(value);

		public override string ToString()
		{
			var typeName = typeof(T).Name;
			if (!_hasValue)
				return $"Unit (Type = {typeName}, HasValue = {HasValue})";
			return $"Unit (Type = {typeName}, Value = {Value})";
		}

		private Unit(T value)
		{
			// A null reference, or a Nullable with no value, gives an empty unit, so Create(null)
			// behaves like Default.
			_hasValue = value != null;
			_value = value;
		}
	}
}
