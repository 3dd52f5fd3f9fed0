/*
 * Checks that a serial stream for a port name that doesn't exist logs an error through an
 * in-memory collector and never reports Connected.
 */
using System;
using System.Collections.Concurrent;
using Lanrotor.Common.Io;
using Lanrotor.Common.Io.Extensions;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Logging.Collectors;
using Xunit;

namespace Tests.LanrotorCommonIo
{
    public class SerialStreamTests
    {
        [Fact]
        public void OpeningAMissingPortLogsTheErrorAndStaysDisconnected()
        {
            using (var log = new InMemoryCollector("Serial", SeverityMap.Enabled))
            {
                var messages = new BlockingCollection<LogMessage>();
                // Flushed hands over messages in batches; each message is queued so the test can
                // wait for one at a time.
                log.Flushed += (s, e) => Array.ForEach(e.Messages, messages.Add);

                using (var stream = StreamFactory.CreateSerialStream("/dev/ttyNoSuchPort0", log))
                {
                    var connected = false;
                    stream.Connected += (s, e) => connected = true;

                    // The stream manager tries to open the port; the failure is logged and closes
                    // the stream.
                    LogMessage message;
                    do
                    {
                        // Other messages may be logged first, so they are skipped until the
                        // failure message arrives; Take fails the test after the timeout.
                        message = Loopback.Take(messages);
                    }
                    while (!message.Message.Contains("Operation failed"));

                    Assert.Equal(Severity.Error, message.Severity);
                    // The message starts with the stream type and the port name.
                    Assert.StartsWith("Stream<Serial, /dev/ttyNoSuchPort0>", message.Message);
                    Assert.False(stream.IsConnected);
                    Assert.False(stream.IsOnline());
                    Assert.False(connected);
                }
            }
        }
    }
}
