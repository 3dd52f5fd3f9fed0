/*
 * Wraps a signed duration counted in Stopwatch ticks, converting to and from milliseconds and
 * nanoseconds through Time's overflow-avoiding scaling at the current Stopwatch frequency.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Lanrotor.Common.Timing {
  [DebuggerDisplay("Span (TotalMillis = {TotalMilliseconds}, TotalNanos = {TotalNanoseconds})")]
  public struct Span : IEquatable<Span> {
    private readonly long _ticks;

    internal Span(long ticks) {
      _ticks = ticks;
    }

    public long Ticks { get { return _ticks; } }

    /// <summary>
    /// Conversions truncate toward zero, so spans shorter than one unit report 0.
    /// </summary>
    public long TotalNanoseconds { get { return Time.TicksToNanoseconds(_ticks, Time.Frequency); } }

    public long TotalMilliseconds { get { return Time.TicksToMilliseconds(_ticks, Time.Frequency); } }

    public static Span FromMilliseconds(long milliseconds) { return new Span(Time.MillisecondsToTicks(milliseconds, Time.Frequency)); }

    public static Span FromNanoseconds(long nanoseconds) { return new Span(Time.NanosecondsToTicks(nanoseconds, Time.Frequency)); }

    public override bool Equals(object obj) {
      // Null and boxed values of any other type compare unequal.
      return (obj != null && obj.GetType() == GetType()) && Equals((Span)obj);
    }

    /// <summary>
    /// Masking to the low 31 bits keeps the hash non-negative, and spans equal by ticks hash alike.
    /// </summary>
    public override int GetHashCode() { return (int)(_ticks & 0x7FFFFFFF); }

    public override string ToString() { return "Span (" + _ticks + ")"; }

    public static bool operator ==(Span x, Span y) { return x._ticks == y._ticks; }

    public static bool operator !=(Span x, Span y) { return x._ticks != y._ticks; }

    public bool Equals(Span other) { return _ticks == other._ticks; }
  }
}
