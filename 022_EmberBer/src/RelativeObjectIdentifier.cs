/*
 * Holds int components as a value type with component-wise equality, an order-sensitive hash that
 * agrees with it, and enumeration. Its members mirror ObjectIdentifier, but it is a distinct type.
 * Equals(object) also checks the runtime type, so a boxed ObjectIdentifier never compares equal to
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ember.Ber
{
	public struct RelativeObjectIdentifier
		: IEquatable<RelativeObjectIdentifier>
		, IEnumerable<int>
	{
		private readonly int[] _items;

		public RelativeObjectIdentifier(IEnumerable<int> items)
		{
			_items = items.ToArray();
		}

		public RelativeObjectIdentifier(params int[] items)
		{
			// No copy is made here, so the caller's array and AsArray are the same storage as this
			// value's components.
			_items = items;
		}

		public RelativeObjectIdentifier(int[] items, int offset, int length)
		{
			_items = new int[length];
			// Copies items[offset, offset+length) into a fresh array owned by this value.
			Array.Copy(items, offset, _items, 0, length);
		}

		public int[] AsArray
		{
			get { return _items; }
		}

		public int Count
		{
			get { return _items.Length; }
		}

		public int this[int index]
		{
			get { return _items[index]; }
		}

		public override bool Equals(object obj)
		{
			return obj != null
				&& obj.GetType() == GetType()
				&& Equals((RelativeObjectIdentifier) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 17;
				foreach (int item in _items)
					hash = hash * 31 + item;
				return hash;
			}
		}

		public override string ToString()
		{
			return String.Format("RelativeObjectIdentifier (Count = {0})", Count);
		}

		public static bool operator ==(RelativeObjectIdentifier x, RelativeObjectIdentifier y)
		{
			return x.Equals(y);
		}

		public static bool operator !=(RelativeObjectIdentifier x, RelativeObjectIdentifier y)
		{
			return !x.Equals(y);
		}

		public bool Equals(RelativeObjectIdentifier other)
		{
			// Checks the lengths first, then scans left to right and stops at the first differing
			// component.
			if (_items.Length != other._items.Length)
				return false;

			for (int i = 0, l = _items.Length; i < l; i += 1)
			{
				if (_items[i] != other._items[i])
					return false;
			}

			return true;
		}

		IEnumerator<int> IEnumerable<int>.GetEnumerator()
		{
			return new Ber.Impl.ArrayEnumerator<int>(_items);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}
	}
}
