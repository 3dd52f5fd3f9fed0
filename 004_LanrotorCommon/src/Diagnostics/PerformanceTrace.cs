using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Lanrotor.Common.Diagnostics
{
    public class PerformanceTrace
    {
        public static Stopwatch Create(bool start = true)
        {
#if DEBUG
            var watch = new Stopwatch();
            if (start == false)
                return watch;

            watch.Start();
            return watch;
#else
            return null;
#endif
        }

        [Conditional("DEBUG")]
        public static void Start(Stopwatch watch, Action<string> action = null, [CallerMemberName] string method = null)
        {
            if (watch == null) return;
            action?.Invoke(method);
            watch.Start();
        }

        [Conditional("DEBUG")]
        public static void ReStart(Stopwatch watch, Action<string> action = null, [CallerMemberName] string method = null)
        {
            if (watch == null) return;
            action?.Invoke(method);
            watch.Restart();
        }

        [Conditional("DEBUG")]
        public static void Stop(Stopwatch watch, Action<string> action = null, [CallerMemberName] string method = null)
        {
            if (watch == null) return;
            action?.Invoke(method);
            watch.Stop();
        }
    }
}
