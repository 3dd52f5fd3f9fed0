using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Collections
{
	/// <summary>
	/// Wraps a HashSet so every member runs under one reader-writer lock: queries take the shared
	/// read lock and mutations take the exclusive write lock. Each call is atomic on its own, but a
	/// sequence of calls is not.
	/// </summary>
	public sealed class ConcurrentHashSet<T> :
		ISet<T>,
		IDisposable
	{
		/// <summary>
		/// Touched only while _sync is held, so the HashSet itself needs no thread safety.
		/// </summary>
		private readonly HashSet<T> _innerHash;
		/// <summary>
		/// NoRecursion means a thread holding either lock cannot take it again. Passing this same
		/// set as the other argument of a set operation therefore fails, because enumerating it
		/// asks for the read lock inside the outer lock.
		/// </summary>
		private readonly ReaderWriterLockSlim _sync = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
		private bool _disposed;

		public ConcurrentHashSet() { _innerHash = new HashSet<T>(); }

		/// <summary>
		/// Initializes a new instance of the <see cref="ConcurrentHashSet{T}"/> class.
		/// </summary>
		/// <param name="collection">that is copied to the new set</param>
		/// <exception cref="System.ArgumentNullException">if collection is null</exception>
		public ConcurrentHashSet(IEnumerable<T> collection)
		{
			Contract.ArgumentNotNull(collection, nameof(collection));
			// The items are copied, so later changes to the source do not reach this set.
			// Duplicates collapse to one entry.
			_innerHash = new HashSet<T>(collection);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConcurrentHashSet{T}"/> class.
		/// </summary>
		/// <param name="comparer">The comparer.</param>
		/// <exception cref="System.ArgumentNullException">comparer</exception>
		public ConcurrentHashSet(IEqualityComparer<T> comparer)
		{
			Contract.ArgumentNotNull(comparer, nameof(comparer));
			// Every later lookup and set operation compares items with this comparer, including
			// items from the other argument.
			_innerHash = new HashSet<T>(comparer);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConcurrentHashSet{T}"/> class.
		/// </summary>
		/// <param name="collection">The coll.</param>
		/// <param name="comparer">The comparer.</param>
		/// <exception cref="System.ArgumentNullException">
		/// collection
		/// or
		/// comparer
		/// </exception>
		public ConcurrentHashSet(IEnumerable<T> collection, IEqualityComparer<T> comparer)
		{
			Contract.ArgumentNotNull(collection, nameof(collection));
			Contract.ArgumentNotNull(comparer, nameof(comparer));
			_innerHash = new HashSet<T>(collection, comparer);
		}

		~ConcurrentHashSet()
		{
			Dispose(false);
		}

		/// <summary>
		/// Gets the number of <typeparamref name="T"/> elements that are contained in a set.
		/// </summary>
		/// <returns>
		/// The number of <typeparamref name="T"/> elements that are contained in the set.
		/// </returns>
		public int Count
		{
			// The count may be out of date as soon as the lock is released.
			get
			{
				using (ReadLockGuard lockGuard = new ReadLockGuard(_sync))
				{
					return _innerHash.Count;
				}
			}
		}

		/// <summary>
		/// Gets a value that indicates whether a set is read-only.
		/// </summary>
		/// <returns>
		/// true if the set is read-only; otherwise, false.
		/// </returns>
		public bool IsReadOnly => false;

		/// <summary>
		/// Adds an item to the set.
		/// </summary>
		/// <returns>
		/// true if the item is added to the set; false if the item is already in the set.
		/// </returns>
		/// <param name="item">The element to add to the set.
		/// </param><exception cref="T:System.NotSupportedException">The set is read-only.
		/// </exception><filterpriority>1</filterpriority>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Add(T item)
		{
			using (WriteLockGuard lockGuard = new WriteLockGuard(_sync))
			{
				return _innerHash.Add(item);
			}
		}

		/// <summary>
		/// Removes all items from the set.
		/// </summary>
		/// <exception cref="T:System.NotSupportedException">The set is read-only.
		/// </exception><filterpriority>1</filterpriority>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Clear()
		{
			using (WriteLockGuard lockGuard = new WriteLockGuard(_sync))
			{
				_innerHash.Clear();
			}
		}

		/// <summary>
		/// Determines whether the <see cref="ConcurrentHashSet{T}"/> contains a specific value.
		/// </summary>
		/// <param name="item">The object to locate in the <see cref="ConcurrentHashSet{T}"/>.</param>
		/// <returns>
		///   <c>true</c> if the <paramref name="item"/> contains; otherwise, <c>false</c>.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Contains(T item)
		{
			// A true result may no longer hold by the next Add or Remove. Use the return value of
			// Add or Remove when the outcome matters.
			using (ReadLockGuard lockGuard = new ReadLockGuard(_sync))
			{
				return _innerHash.Contains(item);
			}
		}

		/// <summary>
		/// Copies the elements of the <see cref="ConcurrentHashSet{T}"/> to an <see cref="T:System.Array"/>, starting at a particular <see cref="T:System.Array"/> index.
		/// </summary>
		/// <param name="array">The one-dimensional <see cref="T:System.Array"/> that is the destination of the elements copied from the <see cref="ConcurrentHashSet{T}"/>. The <see cref="T:System.Array"/> must have zero-based indexing.</param>
		/// <param name="arrayIndex">The zero-based index in <paramref name="array"/> at which copying begins.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void CopyTo(T[] array, int arrayIndex)
		{
			// Sizing the array from Count first is not atomic with this copy. If another thread
			// adds an item in between, HashSet.CopyTo throws because the array is too short.
			using (ReadLockGuard lockGuard = new ReadLockGuard(_sync))
			{
				_innerHash.CopyTo(array, arrayIndex);
			}
		}

		/// <summary>
		/// The other sequence is enumerated while the write lock is held, so every reader and
		/// writer waits until it finishes. A slow or blocking sequence stalls the whole set.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void ExceptWith(IEnumerable<T> other)
		{
			using (WriteLockGuard lockGuard = new WriteLockGuard(_sync))
			{
				_innerHash.ExceptWith(other);
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public IEnumerator<T> GetEnumerator()
		{
			// The enumerator walks an array copied under the read lock. The loop holds no lock and
			// never sees later changes, and each call copies every item.
			using (ReadLockGuard lockGuard = new ReadLockGuard(_sync))
			{
				return new ArrayEnumerator<T>(_innerHash.ToArray());
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void IntersectWith(IEnumerable<T> other)
		{
			using (WriteLockGuard lockGuard = new WriteLockGuard(_sync))
			{
				_innerHash.IntersectWith(other);
			}
		}

		/// <summary>
		/// Read-only comparisons share the read lock, so several can run at once while writers
		/// wait.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsProperSubsetOf(IEnumerable<T> other)
		{
			using (ReadLockGuard lockGuard = new ReadLockGuard(_sync))
			{
				return _innerHash.IsProperSubsetOf(other);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsProperSupersetOf(IEnumerable<T> other)
		{
			using (ReadLockGuard lockGuard = new ReadLockGuard(_sync))
			{
				return _innerHash.IsProperSupersetOf(other);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsSubsetOf(IEnumerable<T> other)
		{
			using (ReadLockGuard lockGuard = new ReadLockGuard(_sync))
			{
				return _innerHash.IsSubsetOf(other);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool IsSupersetOf(IEnumerable<T> other)
		{
			using (ReadLockGuard lockGuard = new ReadLockGuard(_sync))
			{
				return _innerHash.IsSupersetOf(other);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Overlaps(IEnumerable<T> other)
		{
			using (ReadLockGuard lockGuard = new ReadLockGuard(_sync))
			{
				return _innerHash.Overlaps(other);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Remove(T item)
		{
			using (WriteLockGuard lockGuard = new WriteLockGuard(_sync))
			{
				return _innerHash.Remove(item);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool SetEquals(IEnumerable<T> other)
		{
			using (ReadLockGuard lockGuard = new ReadLockGuard(_sync))
			{
				return _innerHash.SetEquals(other);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SymmetricExceptWith(IEnumerable<T> other)
		{
			using (WriteLockGuard lockGuard = new WriteLockGuard(_sync))
			{
				_innerHash.SymmetricExceptWith(other);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void UnionWith(IEnumerable<T> other)
		{
			using (WriteLockGuard lockGuard = new WriteLockGuard(_sync))
			{
				_innerHash.UnionWith(other);
			}
		}

		/// <summary>
		/// The added-or-not result is discarded here; call the public Add to get it.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		void ICollection<T>.Add(T item)
		{
			using (WriteLockGuard lockGuard = new WriteLockGuard(_sync))
			{
				_innerHash.Add(item);
			}
		}

		/// <summary>
		/// Returns an enumerator that iterates through a collection.
		/// </summary>
		/// <returns>
		/// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
		/// </returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			using (ReadLockGuard lockGuard = new ReadLockGuard(_sync))
			{
				return new ArrayEnumerator<T>(_innerHash.ToArray());
			}
		}

		public void Dispose()
		{
			System.GC.SuppressFinalize(this);
			Dispose(true);
		}

		private void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls a no-op, so the lock is disposed once.
			if (!_disposed)
			{
				_disposed = true;
				_sync.Dispose();
			}
		}
	}
}
