/*
 * Supplies the clock readings the timing types build on: wall-clock UTC time and raw Stopwatch
 * ticks. It also converts between ticks, milliseconds and nanoseconds at a given tick frequency.
 */
using System;
using System.Diagnostics;
using Lanrotor.Common.Validation;
using System.Runtime.CompilerServices;

namespace Lanrotor.Common.Timing {
  public static class Time {
    #region Public Static Properties

    public static DateTime UtcNow { get { return DateTime.UtcNow; } }

    public static Stamp TicksAsStamp { get { return new Stamp(Ticks); } }

    public static long Ticks { get { return Stopwatch.GetTimestamp(); } }

    /// <summary>
    /// Ticks per second of the Stopwatch; Span and Stamp pass this to every conversion.
    /// </summary>
    internal static long Frequency { get { return Stopwatch.Frequency; } }

    #endregion

    #region Constants

    public const long OneSecondAsNanoseconds = 1000000000L;

    public const long OneMillisecondAsNanoseconds = 1000000L;

    #endregion

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static long TicksToNanoseconds(long ticks, long frequency) {
      return Scale(ticks, OneSecondAsNanoseconds, frequency);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static long TicksToMilliseconds(long ticks, long frequency) {
      return Scale(ticks, 1000L, frequency);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static long NanosecondsToTicks(long nanoseconds, long frequency) {
      return Scale(nanoseconds, frequency, OneSecondAsNanoseconds);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static long MillisecondsToTicks(long milliseconds, long frequency) {
      return Scale(milliseconds, frequency, 1000L);
    }

    /// <summary>
    /// value * multiplier / divisor, split into whole divisors and remainder so the intermediate
    /// products stay within long.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static long Scale(long value, long multiplier, long divisor) {
      // The remainder is below divisor, so its product with multiplier stays under divisor times
      // multiplier. Division truncates toward zero. E.g. 25,000,000 ticks at 10,000,000 Hz to
      // milliseconds: 2 * 1000 + (5,000,000 * 1000) / 10,000,000 = 2500.
      return (value / divisor) * multiplier + ((value % divisor) * multiplier) / divisor;
    }
  }
}
