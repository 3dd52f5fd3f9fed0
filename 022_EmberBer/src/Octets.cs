/*
 * Wraps a byte array as a value with byte-by-byte equality, an order-sensitive hash that agrees
 * with it, and enumeration. The single-array constructor rejects null and shares the given array,
 * as AsArray does. The offset constructor copies the chosen range into a new array.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ember.Ber
{
	public struct Octets
		: IEnumerable<byte>
		, IEquatable<Octets>
	{
		private readonly byte[] _items;

		public Octets(byte[] items)
		{
			if (items == null)
				throw new ArgumentNullException("items");

			_items = items;
		}

		public Octets(byte[] buffer, int offset, int length)
		{
			_items = new byte[length];
			// Array.Copy throws if offset and length reach past the end of buffer.
			Array.Copy(buffer, offset, _items, 0, length);
		}

		public int Count
		{
			get { return _items.Length; }
		}
		
		public byte this[int index]
		{
			get { return _items[index]; }
		}

		public byte[] AsArray
		{
			get { return _items; }
		}

		public override bool Equals(object obj)
		{
			return obj != null
				&& obj.GetType() == GetType()
				&& Equals((Octets) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// For the single byte 0x01 the hash is 17*31+1 = 528, and unchecked lets longer
				// inputs wrap.
				int hash = 17;
				foreach (byte item in _items)
					hash = hash * 31 + item;
				return hash;
			}
		}

		public override string ToString()
		{
			return String.Format("Octets (Count = {0})", Count);
		}

		public static bool operator ==(Octets x, Octets y)
		{
			return x.Equals(y);
		}

		public static bool operator !=(Octets x, Octets y)
		{
			return !x.Equals(y);
		}

		IEnumerator<byte> IEnumerable<byte>.GetEnumerator()
		{
			return new Ber.Impl.ArrayEnumerator<byte>(_items);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		public bool Equals(Octets other)
		{
			int l = Count;
			if (l != other.Count)
				return false;

			for (int i = 0; i < l; i += 1)
				if (_items[i] != other._items[i])
					return false;

			return true;
		}
	}
}
