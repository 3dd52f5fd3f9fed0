/*
 * Marks a point on the Stopwatch tick timeline. Subtracting two stamps yields a Span, and adding a
 * Span or a millisecond or nanosecond delta yields a later stamp, or an earlier one for negative
 * input. Comparisons work on raw ticks.
 */
using System;
using System.Runtime.CompilerServices;

namespace Lanrotor.Common.Timing {
  public struct Stamp : IEquatable<Stamp> {
    private readonly long _ticks;

    internal Stamp(long ticks) {
      _ticks = ticks;
    }

    public long Ticks { get { return _ticks; } }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Elapsed(long ticks) { return _ticks < ticks; }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Elapsed(Stamp other) { return Elapsed(other.Ticks); }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Span DeltaOf(Stamp other) { return new Span(_ticks - other._ticks); }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Stamp AddDelta(Span span) { return new Stamp(_ticks + span.Ticks); }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Stamp AddDeltaInMilliseconds(long milliseconds) {
      // The delta is converted to ticks first; e.g. 5 ms at a 10,000,000 Hz frequency adds 50,000
      // ticks.
      long rateTicks = Time.MillisecondsToTicks(milliseconds, Time.Frequency);
      return new Stamp(_ticks + rateTicks);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Stamp AddDeltaInNanoseconds(long nanoseconds) {
      long rateTicks = Time.NanosecondsToTicks(nanoseconds, Time.Frequency);
      return new Stamp(_ticks + rateTicks);
    }

    public override bool Equals(object obj) {
      return (obj != null && obj.GetType() == GetType()) && Equals((Stamp)obj);
    }

    public override int GetHashCode() {
      // Keeps the low 32 bits; the cast to int may give a negative hash.
      return (int)(_ticks & 0xFFFFFFFF);
    }

    public static Span operator -(Stamp x, Stamp y) { return x.DeltaOf(y); }

    public static Stamp operator +(Stamp x, Span y) { return x.AddDelta(y); }

    public static bool operator ==(Stamp x, Stamp y) { return x.Ticks == y.Ticks; }
    public static bool operator !=(Stamp x, Stamp y) { return x.Ticks != y.Ticks; }
    public static bool operator <(Stamp x, Stamp y) { return x.Ticks < y.Ticks; }
    public static bool operator >(Stamp x, Stamp y) { return x.Ticks > y.Ticks; }
    public static bool operator <=(Stamp x, Stamp y) { return x.Ticks <= y.Ticks; }
    public static bool operator >=(Stamp x, Stamp y) { return x.Ticks >= y.Ticks; }

    public bool Equals(Stamp other) { return other._ticks == _ticks; }
  }
}
