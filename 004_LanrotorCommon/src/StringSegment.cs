/*
 * Represents a range of an existing string by source, start offset and length, so slicing and
 * splitting create new segments over the same source instead of copying characters. Substring and
 * Split build child segments whose offsets stay absolute within the source, while IndexOf converts
 * hits back to segment-relative positions. Comparison, equality and the string conversion all work
 * on the covered text. The copied string is made once, on first use of AsString, and cached.
 * Ordering compares the shared prefix first, then the length.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Lanrotor.Common.Validation;

namespace Lanrotor.Common
{
	public sealed class StringSegment
		: IComparable<string>, IComparable<StringSegment>, IComparable, ICloneable, IEquatable<string>, IEquatable<StringSegment>, IEnumerable<char>
	{
		private readonly string _source;
		private readonly int _offset;
		private readonly int _length;
		/// <summary>
		/// Builds the copied substring only on first access to AsString, GetHashCode or the string
		/// conversion; later uses return the cached string.
		/// </summary>
		private readonly Lazy<string> _asString;

		public StringSegment(string source, int offset, int length)
		{
			Contract.ArgumentNotNull(source, nameof(source));
			// offset must index an existing character, so an empty source is rejected even when
			// length is 0; together with the next check, the range offset to offset + length stays
			// inside source.
			Contract.Argument(offset < source.Length && offset >= 0, nameof(offset));
			Contract.Argument(offset + length <= source.Length, nameof(offset));
			Contract.Argument(length >= 0, nameof(length));

			_source = source;
			_offset = offset;
			_length = length;
			_asString = new Lazy<string>(ToStringInternal);
		}

		public char this[int index] => _source[_offset + index];

		public int Length => _length;

		public string AsString => _asString.Value;

		public int CompareTo(string other)
		{
			Contract.ArgumentNotNull(other, nameof(other));
			return CompareToInternal(other);
		}

		public int CompareTo(StringSegment other) => CompareToInternal(other);

		public bool Contains(string value) => _source.IndexOf(value, _offset, _length) > -1;

		public int IndexOf(string value, int offset, int length, StringComparison comparison)
		{
			// offset is relative to the segment and length is the number of characters searched; a
			// hit in source coordinates is shifted back by _offset, so a match at source index 5
			// in a segment starting at 3 returns 2.
			int i = _source.IndexOf(value, _offset + offset, length, comparison);
			if (i <= -1)
				return -1;
			return i - _offset;
		}

		public int IndexOf(string value) => IndexOf(value, 0, Length, StringComparison.InvariantCulture);

		public StringSegment Substring(int offset, int length) => new StringSegment(_source, _offset + offset, length);

		public IReadOnlyCollection<StringSegment> Split(char[] separators, int offset = 0, int? maxTokenCount = null)
		{
			// The starting capacity guesses one token per four characters.
			List<StringSegment> tokens = new List<StringSegment>(_length >> 2);
			// Leading separators are skipped, so the first token starts at the first non-separator
			// at or after offset.
			int k = Advance(_offset + offset, separators);
			// c is how many tokens are cut at separators before the rest is taken whole;
			// maxTokenCount 1 gives c = 0 and returns the whole segment as the only token.
			int c = (maxTokenCount ?? int.MaxValue) - 1;
			int end = _length + _offset;
			int start = k;
			if (c < 1)
			{
				tokens.Add(this);
				return tokens;
			}
			while (k < end)
			{
				if (IsSeparator(_source[k], separators))
				{
					// Cuts the token ending before the separator, then skips any run of further
					// separators, so no empty tokens appear: "a,,b" split on ',' gives "a" and
					// "b".
					tokens.Add(new StringSegment(_source, start, k++ - start));
					k = Advance(k, separators);
					start = k;
					// Once c tokens are cut, the remainder becomes the last token unsplit: "a,b,c"
					// with maxTokenCount 2 gives "a" and "b,c".
					if (tokens.Count == c)
					{
						//take the rest.
						if (start < end)
							tokens.Add(new StringSegment(_source, start, end - start));
						return tokens;
					}
				}
				else
				{
					k++;
				}
			}
			//there is still data left but we consumed all tokens.
			if (k == end && start < k)
			{
				// Adds the final token when the text does not end in a separator; a trailing
				// separator leaves start equal to end, so "a," gives only "a".
				tokens.Add(new StringSegment(_source, start, k - start));
			}

			return tokens;
		}

		public IReadOnlyCollection<StringSegment> Split(char separator, int offset = 0, int? maxTokenCount = null)
		{
			List<StringSegment> tokens = new List<StringSegment>(_length >> 2);
			int k = Advance(_offset + offset, separator);
			int c = (maxTokenCount ?? int.MaxValue) - 1;
			int end = _length + _offset;
			int start = k;

			if (c < 1)
			{
				tokens.Add(this);
				return tokens;
			}

			while (k < end)
			{
				if (_source[k] == separator)
				{
					tokens.Add(new StringSegment(_source, start, k++ - start));
					k = Advance(k, separator);
					start = k;
					if (tokens.Count == c)
					{
						//take the rest.
						if (start < end)
							tokens.Add(new StringSegment(_source, start, end - start));
						return tokens;
					}
				}
				else
				{
					k++;
				}
			}
			//there is still data left but we consumed all tokens.
			if (k == end && start < k)
				tokens.Add(new StringSegment(_source, start, k - start));
			return tokens;
		}

		public long ToInt64()
		{
			long l = 0;
			for (int i = _offset; i < _offset + _length; i++)
			{
				// Reads the characters as decimal digits, each char minus '0' (48): "123" gives 1,
				// then 12, then 123; an empty segment gives 0.
				l = (l * 10) + (_source[i] - 48);
			}
			return l;
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false;

			// Only an exact StringSegment or string can be equal; any other type gives false,
			// whatever its text.
			var type = obj.GetType();
			if (type == typeof(StringSegment))
				return CompareToInternal((StringSegment)obj) == 0;
			if (type == typeof(string))
				return CompareToInternal((string)obj) == 0;

			return false;
		}

		/// <summary>
		/// The hash depends only on the text, not on offset, so segments with equal text hash alike.
		/// </summary>
		public override int GetHashCode() => AsString.GetHashCode();

		public static implicit operator string(StringSegment value) => value.AsString;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private int Advance(int i, char separator)
		{
			for (; i < _offset + _length && _source[i] == separator; i++) { }
			return i;
		}

		private int Advance(int i, char[] separators)
		{
			for (; i < _offset + _length && IsSeparator(_source[i], separators); i++) { }
			return i;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private bool IsSeparator(char c, char[] separators)
		{
			int l = separators.Length;
			for (int i = 0; i < l; i++)
			{
				if (separators[i] == c)
					return true;
			}
			return false;
		}

		private string ToStringInternal() => _source.Substring(_offset, _length);

		private int CompareToInternal(string other)
		{
			// Compares only the common prefix with String.Compare, then orders by length: "ab"
			// against "abc" ties on two characters and returns -1 because 2 < 3.
			int result = String.Compare(_source, _offset, other, 0, Math.Min(_length, other.Length));
			return result != 0 ? result : _length.CompareTo(other.Length);
		}

		private int CompareToInternal(StringSegment other)
		{
			int result = String.Compare(_source, _offset, other._source, other._offset, Math.Min(_length, other._length));
			return result != 0 ? result : _length.CompareTo(other._length);
		}

		#region -- Interface Implementations --

		int IComparable<string>.CompareTo(string other) => CompareTo(other);

		int IComparable<StringSegment>.CompareTo(StringSegment other) => CompareToInternal(other);

		/// <summary>
		/// Accepts only a string or a StringSegment; null throws ArgumentNullException and any
		/// other type throws ArgumentException.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			Contract.ArgumentNotNull(obj, nameof(obj));
			var type = obj.GetType();
			if (type == typeof(string)) return CompareToInternal((string)obj);
			if (type == typeof(StringSegment)) return CompareToInternal((StringSegment)obj);
			throw new ArgumentException("obj is of invalid type.");
		}

		/// <summary>
		/// The clone refers to the same source string; only the range values are new.
		/// </summary>
		object ICloneable.Clone() => new StringSegment(_source, _offset, _length);

		bool IEquatable<string>.Equals(string other) => CompareToInternal(other) == 0;

		bool IEquatable<StringSegment>.Equals(StringSegment other) => CompareToInternal(other) == 0;

		IEnumerator<char> IEnumerable<char>.GetEnumerator() => new Enumerator(this);

		IEnumerator IEnumerable.GetEnumerator() => new Enumerator(this);

		#endregion -- Interface Implementations --

		private sealed class Enumerator : IEnumerator<char>
		{
			private readonly StringSegment _segment;
			private int _cursor;

			public Enumerator(StringSegment segment)
			{
				_segment = segment;
				// The cursor holds an absolute source index and starts one before the segment, so
				// the first MoveNext lands on _offset.
				_cursor = segment._offset - 1;
			}

			object IEnumerator.Current => _segment._source[_cursor];

			bool IEnumerator.MoveNext() => ++_cursor < _segment._offset + _segment._length;

			void IEnumerator.Reset() => _cursor = _segment._offset - 1;

			char IEnumerator<char>.Current => _segment._source[_cursor];

			public void Dispose() { }
		}
	}
}
