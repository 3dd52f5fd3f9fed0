/*
 * Represents a BER tag as a class, a container flag and a number, packed through a one-byte
 * preamble in which bits 0xC0 give the class and bit 0x20 the flag. The public constructor yields
 * primitive tags. ToContainer and ToPrimitive rebuild a preamble and pass it through the internal
 * constructor to switch the flag.
 */
using System;

namespace Ember.Ber
{
	public struct Tag : IEquatable<Tag>
	{
		private struct Constant
		{
			internal const byte IsPrimitiveFlag = 0x00;
			internal const byte IsContainerFlag = 0x20;
			internal const byte ClassMask = 0xC0;
			internal const byte FlagsMask = 0x20;
		}

		private readonly Class _class;
		private readonly byte _flags;
		private readonly int _number;
		private int? _hash;

		public Tag(Class @class, int number)
		{
			_hash = null;
			_flags = Constant.IsPrimitiveFlag;
			_class = @class;
			_number = number;
		}

		internal Tag(int preamble, int number)
		{
			_hash = null;
			// For preamble 0xA0, flags become 0x20 (container) and the class comes from
			// Class.Get(0x80).
			_flags = (byte) (preamble & Constant.FlagsMask);
			_class = Class.Get(preamble & Constant.ClassMask);
			_number = number;
		}

		public Class Class
		{
			get { return _class; }
		}

		public int Number
		{
			get { return _number; }
		}

		public bool IsContainer
		{
			get { return _flags == Constant.IsContainerFlag; }
		}

		public Tag ToContainer()
		{
			return new Tag(Constant.IsContainerFlag | _class.Value, _number);
		}

		public Tag ToPrimitive()
		{
			return new Tag(Constant.IsPrimitiveFlag | _class.Value, _number);
		}

		internal int Preamble
		{
			get { return _flags | _class.Value; }
		}

		public override bool Equals(object obj)
		{
			return obj != null
				&& GetType() == obj.GetType()
				&& Equals((Tag) obj);
		}

		public override int GetHashCode()
		{
			// The hash is computed once and cached. Flags are left out, so a tag and its container
			// form share a hash while Equals still tells them apart.
			if (_hash == null)
			{
				_hash = _class.Value << 24 | _number;
			}
			return _hash.Value;
		}

		public override string ToString()
		{
			return String.Format("Tag ({0}-{1})", Class, Number);
		}

		public static bool operator ==(Tag x, Tag y)
		{
			return x.Equals(y);
		}

		public static bool operator !=(Tag x, Tag y)
		{
			return !x.Equals(y);
		}

		public bool Equals(Tag other)
		{
			if (other._number == _number)
			{
				if (other._class.Value == _class.Value)
				{
					return other._flags == _flags;
				}
			}

			return false;
		}
	}
}
