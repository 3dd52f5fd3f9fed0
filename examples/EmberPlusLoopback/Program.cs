using System;
using System.Diagnostics;
using System.Threading;
using Lanrotor.Common.Io;
using Lanrotor.Common.Logging;

namespace EmberPlusLoopback
{
    /// <summary>
    /// Serves the gadget device as an Ember+ provider on 127.0.0.1 (port 9000 or the first
    /// argument), mirrors it with an Ember+ consumer and prints the mirrored tree. It keeps serving
    /// until Enter is pressed, so other consumers can connect too.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 9000;

            using (var loopback = new Loopback("127.0.0.1", port, LogWriter.Default))
            {
                Console.WriteLine("Ember+ provider on 127.0.0.1:{0}; the consumer mirrors:", port);
                var watch = Stopwatch.StartNew();
                while (loopback.Consumer.OperationState != OperationState.Connected && watch.Elapsed < TimeSpan.FromSeconds(20))
                {
                    Thread.Sleep(50);
                }

                Mirror.Browse(loopback.Consumer, TimeSpan.FromSeconds(5));
                Console.Write(Mirror.Print(loopback.Consumer));
                Console.WriteLine("Press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
