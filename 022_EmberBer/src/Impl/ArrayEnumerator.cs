/*
 * Walks an array by index: MoveNext advances a cursor and Current reads the array at it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Ember.Ber.Impl
{
	/// <summary>
	/// Provides an efficient <see cref="IEnumerator{T}"/> for native array types.
	/// </summary>
	/// <typeparam name="T">The element type.</typeparam>
	internal sealed class ArrayEnumerator<T> : IEnumerator<T>
	{
		private readonly T[] _source;
		private readonly int _length;

		private bool _disposed;
		private int _cursor;

		public ArrayEnumerator(T[] source)
		{
			_source = source;
			_length = source.Length;

			// Starting at -1 makes the first MoveNext land on index 0; for an empty array it
			// returns false at once.
			_cursor = -1;
		}

		~ArrayEnumerator()
		{
			Dispose(false);
		}

		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				_disposed = true;
				_cursor = -2;
			}
		}

		T IEnumerator<T>.Current
		{
			get { return _source[_cursor]; }
		}

		object IEnumerator.Current
		{
			get { return _source[_cursor]; }
		}

		bool IEnumerator.MoveNext()
		{
			// Increments then compares; with length 3, calls give true at 0, 1 and 2, then false
			// at 3.
			return ++_cursor < _length;
		}

		void IEnumerator.Reset()
		{
			_cursor = -1;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
