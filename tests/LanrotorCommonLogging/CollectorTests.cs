/*
 * Checks that each log sink, whether console, file, in-memory collector or named-pipe trace, drops
 * severities outside its SeverityMap and passes the rest on. Each test uses a map that allows only
 * Warning, Error and Critical, except the capacity test, which allows everything. Output is
 * captured from a swapped console writer, from a file in a temporary folder, from the Flushed
 * event, or from a pipe server.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Logging.Collectors;
using Xunit;

namespace Tests.LanrotorCommonLogging
{
    public class CollectorTests
    {
        // Bit n enables Severity n.
        private static readonly SeverityMap WarningAndUp = new SeverityMap(
            (1 << (int)Severity.Warning) | (1 << (int)Severity.Error) | (1 << (int)Severity.Critical));

        [Fact]
        public void ConsoleWriterWritesEnabledSeveritiesOnly()
        {
            // Console.Out is process-wide, so the finally block puts the original writer back even
            // if a Write throws.
            var original = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                var writer = new ConsoleWriter(WarningAndUp);
                writer.Write(Severity.Debug, "<debug>");
                writer.Write(Severity.Warning, "<warning>");
                writer.Write(Severity.Critical, "<critical>");
            }
            finally
            {
                Console.SetOut(original);
            }

            var text = output.ToString();
            Assert.DoesNotContain("<debug>", text);
            Assert.Contains("<warning>", text);
            Assert.Contains("<critical>", text);
        }

        [Fact]
        public void FileWriterWritesEnabledSeveritiesOnly()
        {
            // A fresh folder with a random name keeps runs apart, and the finally block deletes
            // it.
            var directory = Path.Combine(Path.GetTempPath(), "logtest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            var path = Path.Combine(directory, "test.log");
            var writer = new FileWriter("File", WarningAndUp);
            try
            {
                writer.Directory = directory;
                writer.Filename = "test.log";
                // Without a timestamp the line holds only the message, so the file's exact
                // contents can be compared.
                writer.LogTimeStamp = false;

                writer.Write(Severity.Debug, "<debug>");
                writer.Write(Severity.Error, "<error>");

                var text = string.Empty;
                var deadline = DateTime.UtcNow.AddSeconds(5);
                // The file is polled for up to five seconds, which allows the write to land after
                // Write returns.
                while (!text.Contains("<error>") && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(20);
                    if (File.Exists(path))
                    {
                        // FileShare.ReadWrite lets this reader open the file while the writer
                        // still holds it open.
                        using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        using (var reader = new StreamReader(stream))
                        {
                            text = reader.ReadToEnd();
                        }
                    }
                }
                // Exact equality also proves the Debug message was never written.
                Assert.Equal("<error>", text);
            }
            finally
            {
                writer.Dispose();
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void InMemoryCollectorFlushesEnabledSeveritiesOnly()
        {
            using (var collector = new InMemoryCollector("Memory", WarningAndUp))
            {
                // With FlushPeriod set to 0 no timed flush runs, so only the explicit Flush
                // produces the single batch.
                collector.FlushPeriod = 0;
                LogMessage[] flushed = null;
                collector.Flushed += (s, e) => flushed = e.Messages;

                collector.Write(Severity.Informational, "info");
                collector.Write(Severity.Warning, "warning");
                collector.Flush();

                var message = Assert.Single(flushed);
                Assert.Equal(Severity.Warning, message.Severity);
                Assert.Equal("warning", message.Message);
            }
        }

        [Fact]
        public void InMemoryCollectorFlushesOnWriteOnceCapacityIsPassed()
        {
            using (var collector = new InMemoryCollector("Memory", SeverityMap.Enabled))
            {
                collector.FlushPeriod = 0;
                // With capacity 2, the first two writes are only buffered. The third write exceeds
                // the capacity and flushes all three messages in one batch.
                collector.Capacity = 2;
                LogMessage[] flushed = null;
                collector.Flushed += (s, e) => flushed = e.Messages;

                collector.Write(Severity.Error, "1");
                collector.Write(Severity.Error, "2");
                Assert.Null(flushed);
                collector.Write(Severity.Error, "3");

                Assert.Equal(new[] { "1", "2", "3" }, flushed.Select(m => m.Message));
            }
        }

        [Fact]
        public async Task CommTraceSendsEnabledSeveritiesToThePipe()
        {
            // The trace is expected to connect to a pipe named "CommTrace", so the server must
            // exist before any Write.
            using (var server = new NamedPipeServerStream("CommTrace", PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
            {
                var accepted = server.WaitForConnectionAsync();
                var trace = new CommTrace(WarningAndUp);

                trace.Write(Severity.Debug, "dbg");
                trace.Write(Severity.Warning, "warn");

                await accepted.WaitAsync(TimeSpan.FromSeconds(5));
                // Eleven bytes make one frame: a 7-byte header plus the 4 bytes of "warn". The
                // Debug write sends nothing, so the Warning frame comes first.
                var frame = new byte[11];
                await server.ReadExactlyAsync(frame).AsTask().WaitAsync(TimeSpan.FromSeconds(5));

                // Lead byte, "~B" + background Black (15), "~C" + foreground Yellow (2), text.
                Assert.Equal(new byte[] { 0x0B, (byte)'~', (byte)'B', 'A' + 15, (byte)'~', (byte)'C', 'A' + 2 }, frame.Take(7));
                Assert.Equal("warn", Encoding.ASCII.GetString(frame, 7, 4));
            }
        }
    }
}
