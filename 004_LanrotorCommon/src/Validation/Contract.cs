/*
 * Guard helpers that throw when a check fails: ArgumentException variants for invalid arguments,
 * ArgumentOutOfRangeException for range checks, ObjectDisposedException for disposal, and
 * caller-built exceptions through factory delegates. The factories run only when the check fails,
 * so a costly exception or message is built only then.
 */
using System;
using System.Runtime.CompilerServices;

namespace Lanrotor.Common.Validation
{
	public static class Contract
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void IsTrue<TException>(bool expression, Func<TException> exceptionFactory)
			where TException : Exception
		{
			if (!expression)
				throw exceptionFactory();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void IsFalse<TException>(bool expression, Func<TException> exceptionFactory)
			where TException : Exception
		{
			if (expression)
				throw exceptionFactory();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ArgumentNotNull<T>(T argument, string name) where T : class
		{
			if (argument == null)
				throw new ArgumentNullException(name);
		}

		/// <summary>
		/// Returns the checked argument so a caller can validate and assign in one expression.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static T ArgumentNotNullPassthrough<T>(T argument, string name) where T : class
		{
			ArgumentNotNull(argument, name);
			return argument;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Argument(bool expression, string name)
		{
			if (!expression)
				throw new ArgumentException("The argument " + name + " is invalid.", name);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Argument(bool expression, string name, string message)
		{
			if (!expression)
				throw new ArgumentException(message, name);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Argument<T>(T argument, Predicate<T> expression, string name, string message)
		{
			if (!expression(argument))
				throw new ArgumentException(message, name);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void Argument<T>(T argument, Predicate<T> expression, string name)
		{
			if (!expression(argument))
				throw new ArgumentException("The argument " + name + " is invalid.", name);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ArgumentWithinRange<T>(T[] array, int index, string name)
		{
			// index must address an existing element: for an array of length 4, 0 to 3 pass and 4
			// throws.
			if (index < 0 || index >= array.Length)
				throw new ArgumentOutOfRangeException(name);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ArgumentWithinRange<T>(T[] array, int offset, int length)
		{
			// offset may equal the array length to describe an empty range at the end: for length
			// 4, offset 4 with length 0 passes, while offset 3 with length 2 throws for length.
			if (offset < 0 || offset > array.Length)
				throw new ArgumentOutOfRangeException(nameof(offset));
			if (length < 0 || (offset + length) > array.Length)
				throw new ArgumentOutOfRangeException(nameof(length));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ArgumentWithinRange(long value, long min, long max, string name)
		{
			// Both bounds are inclusive, so value equal to min or max passes.
			if (value < min || value > max)
				throw new ArgumentOutOfRangeException(name);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ArgumentWithinRange(float value, float min, float max, string name)
		{
			if (value < min || value > max)
				throw new ArgumentOutOfRangeException(name);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void ArgumentWithinRange(double value, double min, double max, string name)
		{
			if (value < min || value > max)
				throw new ArgumentOutOfRangeException(name);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void NotDisposed(bool disposed, IDisposable disposable)
		{
			// The exception's object name is the disposable's ToString text.
			if (disposed)
				throw new ObjectDisposedException(disposable.ToString());
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void NotNull<TException>(object obj, Func<TException> exceptionFactory) where TException : Exception
		{
			// Throws the factory's exception for a null obj, for callers that need a type other
			// than ArgumentNullException.
			if (obj == null) throw exceptionFactory();
		}
	}
}
