/*
 * Drives automatic reconnects: one shared MultiTimer with a one-second period and Parallel
 * invocation calls Tick for each registered stream, and Tick may start Connect. Streams take part
 * only between RegisterStream and UnregisterStream.
 */
using System;

using Lanrotor.Common.Extensions;
using Lanrotor.Common.Threading;

namespace Lanrotor.Common.Io
{
    internal static class StreamManager
    {
        private static readonly MultiTimer<IStream> s_timer;

        static StreamManager()
        {
            s_timer = new MultiTimer<IStream>(Tick, MultiTimer<IStream>.CallbackInvocationMode.Parallel) { Period = TimeSpan.FromSeconds(1) };
        }

        public static void RegisterStream(IStream stream)
        {
            s_timer.Register(stream);
        }

        public static void UnregisterStream(IStream stream)
        {
            s_timer.Unregister(stream);
        }

        private static void Tick(IStream stream, DateTime now)
        {
            // All three conditions must hold; a pending stream is skipped.
            if (!stream.IsConnected &&
                !stream.IsPending &&
                stream.TimeOfLastConnect.Expired(now, stream.ReconnectPeriod))
            {
                stream.Connect();
            }
        }
    }
}
