/*
 * Predicts a switch time aligned to the middle of a display frame at 50 or 60 frames per second.
 * It works only on the nanosecond part of the current time and carries whole seconds back into the
 * result. GetPreferredSwitchTimeAuto picks between the two strategies by mode.
 */
using System;

namespace Lanrotor.Common.Timing {
  public static class PreciseTimePredict {
    #region Public Methods

    /// <summary>
    /// Any mode other than Default or Exact throws, with the mode's numeric value in the message.
    /// </summary>
    public static PreciseTime GetPreferredSwitchTimeAuto(PreciseTime now, Frequency frequency, long framesToSkipOrDelayInMs, PredictMode mode) {
      switch (mode) {
        case PredictMode.Default:
          return GetPreferredSwitchTime(now, frequency, framesToSkipOrDelayInMs);
        case PredictMode.Exact:
          return GetPreferredSwitchTimeExact(now, frequency, framesToSkipOrDelayInMs);
        default:
          throw new ArgumentException(string.Format("An invalid mode has been specified ({0}).", (int)mode));
      }
    }

    /// <summary>
    /// Given the current time and refresh rate, this function find the time during the next frame
    /// that's the closest to the current time, but far enough into the future to accomodate user
    /// delay.
    /// </summary>
    public static PreciseTime GetPreferredSwitchTime(PreciseTime now, Frequency frequency, long minimumDelay) {
      long period = s_period[(int)frequency];
      // Counts the whole frames elapsed in this second by now plus the delay; e.g. at 50 fps
      // (period 20,000,000 ns), 5,000,000 ns plus 30 ms gives 1.
      long cycles = (now.Nanoseconds + (minimumDelay * Time.OneMillisecondAsNanoseconds)) / period;
      long offset = s_offset[(int)frequency];
      // Moves to the frame after that and adds half a period: (1 + 1) * 20,000,000 + 10,000,000 =
      // 50,000,000 ns, so the result lands 0.05 s into the current second.
      long nanos = (cycles + 1) * period + offset;
      // Nanoseconds past a full second are carried into the seconds field.
      long secAdjust = nanos / Time.OneSecondAsNanoseconds;
      long nanosRemainder = nanos % Time.OneSecondAsNanoseconds;
      long seconds = now.Seconds + secAdjust;
      return PreciseTime.From(seconds, nanosRemainder);
    }

    public static PreciseTime GetPreferredSwitchTimeExact(PreciseTime now, Frequency frequency, long minimumDelay) {
      long period = s_period[(int)frequency];
      // Unlike the default method, this floors to the start of the frame that contains now plus
      // the delay (20,000,000 for the same numbers) and does not skip ahead a frame.
      long boundary = ((now.Nanoseconds + (minimumDelay * Time.OneMillisecondAsNanoseconds)) / period) * period;

      // Only a negative delay can place the boundary before now; the loop steps forward one period
      // at a time until it is not earlier.
      while (boundary < now.Nanoseconds) {
        boundary += period;
      }

      // Adding half a period gives 30,000,000 ns for the example, the middle of that frame.
      boundary += s_offset[(int)frequency];

      long sec = now.Seconds + (boundary / Time.OneSecondAsNanoseconds);
      long nanos = boundary % Time.OneSecondAsNanoseconds;

      return PreciseTime.From(sec, nanos);
    }

    #endregion

    #region Private Methods

    private static long FramesPerSecondToPeriodInNanoseconds(long fps) {
      return Time.OneSecondAsNanoseconds / fps;
    }

    private static long FramesPerSecondToOffsetInNanoseconds(long fps) {
      return (Time.OneSecondAsNanoseconds / fps) / 2;
    }

    /// <summary>
    /// Index 0 holds the 50 fps values and index 1 the 60 fps values, so the Frequency value cast
    /// to int selects the row; at 60 fps the period truncates to 16,666,666 ns.
    /// </summary>
    private static readonly long[] s_period = new long[] { FramesPerSecondToPeriodInNanoseconds(50), FramesPerSecondToPeriodInNanoseconds(60) };
    private static readonly long[] s_offset = new long[] { FramesPerSecondToOffsetInNanoseconds(50), FramesPerSecondToOffsetInNanoseconds(60) };

    #endregion
  }
}
