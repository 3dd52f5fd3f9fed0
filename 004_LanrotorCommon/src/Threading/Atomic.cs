/*
 * Gives two kinds of thread-safe access to shared values. The static Atomic helpers read or swap a
 * field either under a lock object that the caller supplies or through Interlocked operations on
 * references. Atomic<T> wraps a mutable numeric cell and forwards every read, write and arithmetic
 * step to an internal AtomicStore. The only store shown keeps a long and uses one Interlocked call
 * per operation, and Atomic.Create is the public way to build one. Some arithmetic operators copy
 * the store first and others change it in place, so whether the left operand changes depends on
 * the operator.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Threading
{
    public static class Atomic
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Atomic<long> Create(long value)
        {
            // Atomic<long> has only an internal constructor, so this factory supplies the
            // long-backed store, and the new cell starts at value.
            return new Atomic<long>(Atomic<long>.AtomicStore.Create(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T Get<T>(ref T location, object sync)
        {
            // Callers must lock on the same sync object for every read and write of location,
            // because the lock only orders access among code that locks on that object.
            Contract.ArgumentNotNull(sync, nameof(sync));

            // Taking the lock acts as a memory barrier, so the value returned is the latest one
            // written under the same lock.
            lock (sync)
            {
                return location;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T GetAndSetToNull<T>(ref T location, object sync) where T : class
        {
            // Passing null as the new value returns the old reference and clears the field in one
            // locked step, so two racing callers using the same sync object cannot both receive
            // the same non-null reference.
            return GetAndSet<T>(ref location, null, sync);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T GetAndSet<T>(ref T location, T value, object sync)
        {
            Contract.ArgumentNotNull(sync, nameof(sync));

            lock (sync)
            {
                // The read and the write happen under one lock, so no other locked writer can get
                // in between them; if location holds A and value is B, the call returns A and
                // leaves B.
                var original = location;
                location = value;

                return original;
            }            
        }

        /// <summary>
        /// A compare-exchange that never changes the field gives a full-fence read of a reference
        /// without a separate lock object.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T InterlockedGet<T>(ref T location) where T : class 
        {
            return Interlocked.CompareExchange(ref location, null, null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T InterlockedGetAndSet<T>(ref T location, T value) where T : class
        {
            // Returns the previous reference while storing value, with no lock object needed.
            return Interlocked.Exchange(ref location, value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T InterlockedGetAndSetIfEqual<T>(ref T location, T comparand, T value) where T : class
        {
            // The argument order differs from Interlocked.CompareExchange: value is stored only if
            // location currently holds comparand (compared by reference), and the previous
            // reference is returned either way, so a result equal to comparand means the swap
            // happened.
            return Interlocked.CompareExchange(ref location, value, comparand);
        }
    }

    [DebuggerDisplay("Value = {Value}")]
    public sealed class Atomic<T> where T : struct, IConvertible
    {
        /// <summary>
        /// Nested factory that picks the concrete store for long, the only store implementation
        /// here.
        /// </summary>
        internal static class AtomicStore
        {
            public static AtomicStore<long> Create(long value)
            {
                return new AtomicBaseInt64(value);
            }
        }

        /// <summary>
        /// Abstract numeric cell that Atomic&lt;T&gt; delegates to. The Int64 implementation makes
        /// each operation a single Interlocked call, but two calls in a row are not atomic
        /// together.
        /// </summary>
        internal abstract class AtomicStore<V> : ICloneable<AtomicStore<V>>, IEquatable<AtomicStore<V>> where V : struct, IConvertible
        {
            /// <summary>
            /// Unit step used by the ++ and -- operators.
            /// </summary>
            public abstract V One {[MethodImpl(MethodImplOptions.AggressiveInlining)] get; }
            public abstract V Value { [MethodImpl(MethodImplOptions.AggressiveInlining)]get; [MethodImpl(MethodImplOptions.AggressiveInlining)]set; }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public abstract V Add(V operand);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public abstract V Subtract(V operand);

            /// <summary>
            /// Returns true only when the stored value equaled comparand and was replaced by
            /// comparand plus operand.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public abstract bool AddIfEqualsComparand(V operand, V comparand);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public abstract bool SubtractIfEqualsComparand(V operand, V comparand);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public abstract AtomicStore<V> Clone();

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public abstract bool Equals(V other);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            AtomicStore<V> ICloneable<AtomicStore<V>>.Clone()
            {
                return Clone();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            bool IEquatable<AtomicStore<V>>.Equals(AtomicStore<V> other)
            {
                return Equals(other);
            }
        }

        private sealed class AtomicBaseInt64 : AtomicStore<Int64>
        {
            /// <summary>
            /// Only accessed through Interlocked calls, so reads and writes of the 64-bit value
            /// stay atomic.
            /// </summary>
            private long _value;

            internal AtomicBaseInt64(long value)
            {
                _value = value;
            }

            public override long One
            {
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                get { return 1L; }
            }

            public override long Value
            {
                // Interlocked.Read is used because a plain 64-bit read can tear on 32-bit
                // platforms.
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                get { return Interlocked.Read(ref _value); }
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                set { Interlocked.Exchange(ref _value, value); }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override long Add(long operand)
            {
                // Returns the new value; Interlocked.Add wraps on overflow, so long.MaxValue plus
                // 1 gives long.MinValue.
                return Interlocked.Add(ref _value, operand);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override long Subtract(long operand)
            {
                // Subtraction is done by adding the negated operand; for example, value 10 and
                // operand 3 stores 7.
                return Interlocked.Add(ref _value, -operand);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override bool AddIfEqualsComparand(long operand, long comparand)
            {
                // CompareExchange returns the value it found, so equality with comparand means the
                // swap took place. With value 5, operand 2 and comparand 5 it stores 7 and returns
                // true; with value 6 it leaves 6 and returns false.
                return Interlocked.CompareExchange(ref _value, comparand + operand, comparand) == comparand;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override bool SubtractIfEqualsComparand(long operand, long comparand)
            {
                return Interlocked.CompareExchange(ref _value, comparand - operand, comparand) == comparand;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override AtomicStore<long> Clone()
            {
                // Copies the current value into a new, independent cell, so later changes to
                // either cell do not affect the other.
                return new AtomicBaseInt64(Value);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override bool Equals(long other)
            {
                return Value == other;
            }
        }

        /// <summary>
        /// Every operation on this instance goes through this store; it is readonly, so the wrapper
        /// always refers to the same store.
        /// </summary>
        private readonly AtomicStore<T> _value;

        internal Atomic(AtomicStore<T> value)
        {
            _value = value;
        }

        public T Value
        {
            get { return _value.Value; }
            set { _value.Value = value; }
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator T(Atomic<T> value)
        {
            return value.Value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(Atomic<T> x, T y)
        {
            // Compares the stored value at the moment of the call with y.
            return x._value.Equals(y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(Atomic<T> x, Atomic<T> y)
        {
            // Two null wrappers count as equal, and one null with one non-null counts as unequal.
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return ReferenceEquals(x, y);
            return x._value.Equals(y.Value);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(Atomic<T> x, T y)
        {
            return !(x._value.Equals(y));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(Atomic<T> x, Atomic<T> y)
        {
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return !ReferenceEquals(x, y);
            return !(x._value.Equals(y.Value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Atomic<T> operator +(Atomic<T> x, T y)
        {
            // Clones the left store first, so x itself is unchanged and a new Atomic holds x plus
            // y; for example, x at 4 and y of 3 gives a new cell at 7 while x stays at 4.
            return new Atomic<T>(x._value.Clone()).Increment(y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Atomic<T> operator +(Atomic<T> x, Atomic<T> y)
        {
            return new Atomic<T>(x._value.Clone()).Increment(y.Value);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Atomic<T> operator -(Atomic<T> x, T y)
        {
            return new Atomic<T>(x._value.Clone()).Decrement(y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Atomic<T> operator -(Atomic<T> x, Atomic<T> y)
        {
            return new Atomic<T>(x._value.Clone()).Decrement(y.Value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Atomic<T> operator ++(Atomic<T> x)
        {
            // Unlike +, this changes x in place and returns the same instance, so the prefix and
            // postfix forms both leave the variable referring to the incremented cell.
            return x.Increment(x._value.One);            
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Atomic<T> operator --(Atomic<T> x)
        {
            return x.Decrement(x._value.One);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Atomic<T> Increment(T value)
        {
            // The new value returned by Add is discarded, and the instance is returned so calls
            // can be chained.
            _value.Add(value);

            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Atomic<T> Decrement(T value)
        {
            _value.Subtract(value);

            return this;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IncrementIf(T value, T comparand)
        {
            // Conditional add that succeeds only if the current value equals comparand, which lets
            // callers build compare-and-retry loops.
            return _value.AddIfEqualsComparand(value, comparand);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool DecrementIf(T value, T comparand)
        {
            return _value.SubtractIfEqualsComparand(value, comparand);
        }

        public override int GetHashCode()
        {
            // The hash follows the current value, so it changes whenever the cell is changed.
            return _value.Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Two distinct Atomic instances are equal when their current values match at the
            // moment of the call.
            return obj != null && 
                   obj is Atomic<T> && 
                   _value.Equals((obj as Atomic<T>).Value);
        }

        public override string ToString()
        {
            return _value.Value.ToString();
        }
    }
}
