/*
 * Wraps an int array of identifier components as a value with element-wise equality, a hash that
 * agrees with it, and enumeration. The enumerable and offset constructors build a new array. The
 * params constructor and AsArray share their array with the caller, so writes to that array change
 * this value's equality and hash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ember.Ber
{
	public struct ObjectIdentifier
		: IEquatable<ObjectIdentifier>
		, IEnumerable<int>
	{
		private readonly int[] _items;

		public ObjectIdentifier(IEnumerable<int> items)
		{
			_items = items.ToArray();
		}

		public ObjectIdentifier(params int[] items)
		{
			_items = items;
		}

		public ObjectIdentifier(int[] items, int offset, int length)
		{
			_items = new int[length];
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
				&& Equals((ObjectIdentifier) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// The hash depends on component order. For {1, 2} it is (17*31+1)*31+2 = 16370,
				// and unchecked lets longer sequences wrap instead of throwing.
				int hash = 17;
				foreach (int item in _items)
					hash = hash * 31 + item;
				return hash;
			}
		}

		public override string ToString()
		{
			return String.Format("ObjectIdentifier (Count = {0})", Count);
		}

		public static bool operator ==(ObjectIdentifier x, ObjectIdentifier y)
		{
			return x.Equals(y);
		}

		public static bool operator !=(ObjectIdentifier x, ObjectIdentifier y)
		{
			return !x.Equals(y);
		}

		public bool Equals(ObjectIdentifier other)
		{
			// Two values are equal only when their lengths match and every component matches in
			// order, which is what GetHashCode relies on.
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
