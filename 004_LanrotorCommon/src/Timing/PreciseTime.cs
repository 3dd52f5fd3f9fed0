/*
 * Immutable time value kept as whole seconds plus a nanosecond part. It offers factories from
 * milliseconds, nanoseconds or a dotted string, addition with carry, and value equality. Factories
 * that split a single total use C# truncating division and remainder, so both parts take the sign
 * of the total.
 */
using System;
using System.Runtime.CompilerServices;
using Lanrotor.Common.Validation;
namespace Lanrotor.Common.Timing
{
	public struct PreciseTime : IEquatable<PreciseTime>
	{
		private readonly long _seconds;
		private readonly long _nanoseconds;

		public long Seconds { get { return _seconds;} }
		public long Nanoseconds { get { return _nanoseconds;} }
		public bool IsZero { get { return _seconds == 0 && _nanoseconds == 0;} }

		public static PreciseTime Parse(string value)
		{
			Contract.ArgumentNotNull(value, nameof(value));
			int count;
			// Seconds are read up to the '.' separator. The nanosecond digits start one character
			// after the reported count, stepping over the dot. They are taken as a raw nanosecond
			// count, so nine digits are needed to round-trip with ToString.
			var seconds = PositiveInteger.Parse(value, 0, value.Length, '.',
				PositiveInteger.Flags.None, out count);
			var count2 = count + 1;
			var nanoseconds = PositiveInteger.Parse(value, count2, value.Length - count2, PositiveInteger.Flags.None);
			return new PreciseTime(seconds, nanoseconds);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static PreciseTime From(long seconds, long nanoseconds)
		{
			return new PreciseTime(seconds, nanoseconds);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static PreciseTime FromMilliseconds(long milliseconds)
		{
			var seconds = milliseconds / 1000;
			// For 1500 ms this gives 1 s plus 500 ms in nanoseconds. For -1500 ms it gives -1 s
			// plus -500 ms in nanoseconds.
			var nanoseconds = milliseconds % 1000 * Time.OneMillisecondAsNanoseconds;
			return new PreciseTime(seconds, nanoseconds);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static PreciseTime FromNanoseconds(long nanoseconds)
		{
			return new PreciseTime(nanoseconds/Time.OneSecondAsNanoseconds, nanoseconds%Time.OneSecondAsNanoseconds);
		}

		public static PreciseTime operator +(PreciseTime x, PreciseTime y)
		{
			var seconds = x._seconds + y._seconds;
			var nanoseconds = x._nanoseconds + y._nanoseconds;
			// Nanosecond parts that sum past one second carry into seconds. For example,
			// 1.700000000 plus 0.500000000 yields 2.200000000.
			var carriedSeconds = nanoseconds / Time.OneSecondAsNanoseconds;
			var remainingNanoseconds = nanoseconds % Time.OneSecondAsNanoseconds;
			return new PreciseTime(seconds + carriedSeconds, remainingNanoseconds);
		}

		public override string ToString()
		{
			// D9 pads the nanoseconds to nine digits, so 1 s and 5 ns prints as 1.000000005.
			return $"{_seconds}.{_nanoseconds.ToString("D9")}";
		}

		public override int GetHashCode()
		{
			// XORs the two parts and masks off the sign bit, so the hash is never negative.
			return (int)((_seconds ^ _nanoseconds) & 0x7fffffff);
		}

		public override bool Equals(object obj)
		{
			// Only a boxed PreciseTime can match; null or any other type compares unequal.
			return obj != null && obj.GetType() == GetType() && Equals((PreciseTime) obj);
		}

		public static bool operator ==(PreciseTime x, PreciseTime y)
		{
			return x.Equals(y);
		}

		public static bool operator !=(PreciseTime x, PreciseTime y)
		{
			return !x.Equals(y);
		}

		private PreciseTime(long seconds, long nanoseconds)
		{
			_seconds = seconds;
			_nanoseconds = nanoseconds;
		}

		public bool Equals(PreciseTime other)
		{
			return _seconds == other._seconds && _nanoseconds == other._nanoseconds;
		}
	}
}
