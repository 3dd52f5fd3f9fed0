using System;
using System.Diagnostics;
using Lanrotor.Common.Validation;
using System.Runtime.CompilerServices;

namespace Lanrotor.Common.Timing {
  /// <summary>
  /// Converts between Stopwatch ticks and wall units using Stopwatch.Frequency.
  /// </summary>
  public static class Time {
    #region Public Static Properties

    public static DateTime UtcNow { get { return DateTime.UtcNow; } }

    public static Stamp TicksAsStamp { get { return new Stamp(Ticks); } }

    /// <summary>
    /// Monotonic high-resolution counter, unrelated to UtcNow, so the two must not be mixed.
    /// </summary>
    public static long Ticks { get { return Stopwatch.GetTimestamp(); } }

    internal static long Frequency { get { return Stopwatch.Frequency; } }

    #endregion

    #region Constants

    public const long OneSecondAsNanoseconds = 1000000000L;

    public const long OneMillisecondAsNanoseconds = 1000000L;

    #endregion

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static long TicksToNanoseconds(long ticks, long frequency) {
      // Multiplies before dividing to keep precision; at 10 MHz, ticks above about 9.2e9, roughly
      // 15 minutes, overflow long.
      return (ticks * OneSecondAsNanoseconds) / frequency;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static long TicksToMilliseconds(long ticks, long frequency) {
      // Goes through nanoseconds, so it overflows at the same tick range as TicksToNanoseconds.
      return ((ticks * OneSecondAsNanoseconds) / frequency) / OneMillisecondAsNanoseconds;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static long NanosecondsToTicks(long nanoseconds, long frequency) {
      return (nanoseconds * frequency) / OneSecondAsNanoseconds;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static long MillisecondsToTicks(long milliseconds, long frequency) {
      // The first multiplication by 1e6 then by frequency overflows for large inputs; at 10 MHz,
      // around 922 seconds.
      return (((milliseconds * OneMillisecondAsNanoseconds) * frequency) / OneSecondAsNanoseconds);
    }
  }
}
