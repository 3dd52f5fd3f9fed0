using System;

namespace Lanrotor.Common.Extensions
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// Tells whether at least span has passed from time until now (UTC).
        /// </summary>
        public static bool Expired(this DateTime time, TimeSpan span)
        {
            return Expired(time, DateTime.UtcNow, span);
        }

        /// <summary>
        /// Tells whether at least span has passed from time until now.
        /// </summary>
        public static bool Expired(this DateTime time, DateTime now, TimeSpan span)
        {
            return now - time >= span;
        }
    }
}
