/*
 * Runs LineDriver against a test TcpListener on loopback with each kind of message scheduler. Each
 * test builds the driver through CreateDriver, which points its address list at the listener and
 * sets the greeting. The test then accepts the driver's connection and polls OperationState with
 * WaitFor. The tests cover connecting, decoding and answering, load and unload events in a
 * ProtocolTable, a synchronized-scheduler timeout, and settings changes that reopen the stream on
 * another listener.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lanrotor.Common.Io;
using Lanrotor.Common.Io.Extensions;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Scheduling;
using Xunit;

namespace Tests.LanrotorProtocol
{
    public sealed class ProtocolHostTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance per test, so each test has its own agent and listener,
        /// released in Dispose.
        /// </summary>
        private readonly Agent _agent = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.ContinueOnUnhandledExceptions);
        /// <summary>
        /// Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public ProtocolHostTests()
        {
            _listener.Start();
        }

        public void Dispose()
        {
            _listener.Stop();
            _agent.Dispose();
        }

        private static IMessageSchedulerFactory Factory(string kind)
        {
            switch (kind)
            {
                case "Async": return new MessageSchedulerFactory<AsyncMessageScheduler>();
                case "Synchronized": return new MessageSchedulerFactory<SynchronizedMessageScheduler>();
                case "DeferredAsync": return new MessageSchedulerFactory<DeferredAsyncMessageScheduler>();
                // Any other kind, including "DeferredSynchronized", gets the deferred synchronized
                // scheduler.
                default: return new MessageSchedulerFactory<DeferredSynchronizedMessageScheduler>();
            }
        }

        private LineDriver CreateDriver(string kind, ProtocolTable table, Guid handle)
        {
            var settings = new Settings(LineDriver.Description, table);
            settings.SetAddressList(new[] { "127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port });
            settings.SetSingleOption("Greeting", new Variant("hi"));
            return new LineDriver(new CreateContext(handle, _agent, settings, LogWriter.Default, null), Factory(kind));
        }

        private TcpClient Accept()
        {
            // Polling Pending keeps Accept from blocking past the WaitFor limit.
            WaitFor(() => _listener.Pending());
            return _listener.AcceptTcpClient();
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 10 ms for up to 5 seconds; the last check runs once more, so a late
            // success still passes and a timeout fails the assert.
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        [Theory]
        [InlineData("Async")]
        [InlineData("Synchronized")]
        [InlineData("DeferredAsync")]
        [InlineData("DeferredSynchronized")]
        public void DriverConnectsDecodesAnswersAndReportsState(string kind)
        {
            var handle = Guid.NewGuid();
            var loaded = 0;
            var unloaded = 0;
            using (var table = new ProtocolTable())
            {
                table.Register(new Variant("line"), handle);
                // The events are counted only for this handle.
                table.ProtocolLoaded += (s, e) => { if (e.Handle == handle) loaded++; };
                table.ProtocolUnloaded += (s, e) => { if (e.Handle == handle) unloaded++; };

                var driver = CreateDriver(kind, table, handle);
                Assert.Equal(1, loaded);
                Assert.Same(driver, table.GetMappings().Single().Protocol);

                using (var client = Accept())
                {
                    // ReadLine throws after 5 seconds instead of hanging when no line comes.
                    client.ReceiveTimeout = 5000;
                    var reader = new System.IO.StreamReader(client.GetStream(), Encoding.ASCII);
                    var writer = client.GetStream();

                    // The greeting comes from the settings, written once the stream connected.
                    Assert.Equal("hi", reader.ReadLine());
                    WaitFor(() => driver.OperationState == OperationState.Connected);
                    Assert.True(driver.IsOnline());

                    // Split across two writes, so the decoder must join the line.
                    writer.Write(Encoding.ASCII.GetBytes("pi"));
                    Thread.Sleep(20);
                    writer.Write(Encoding.ASCII.GetBytes("ng\nsecond\n"));
                    // Both replies come back in order, the first only after the decoder has joined
                    // pi and ng.
                    Assert.Equal("re:ping", reader.ReadLine());
                    Assert.Equal("re:second", reader.ReadLine());

                    // Stopping the listener and then closing the client at the end of the block
                    // ends the connection, which the driver reports as Disconnected.
                    _listener.Stop();
                }

                WaitFor(() => driver.OperationState == OperationState.Disconnected);

                driver.Dispose();
                Assert.Equal(1, unloaded);
                // After Dispose, the stream kept from OnStreamConnected refuses writes, and the
                // table keeps the mapping with no protocol.
                Assert.Throws<ObjectDisposedException>(() => driver.Stream.Write(new StreamBuffer(new byte[1])));
                Assert.Null(table.GetMappings().Single().Protocol);
            }
        }

        [Fact]
        public void SynchronizedTimeoutMakesDriverIdleUntilThePeerAnswers()
        {
            var driver = CreateDriver("Synchronized", new ProtocolTable(), Guid.NewGuid());
            try
            {
                ((SynchronizedMessageScheduler)driver.Scheduler).MessageTimeout = TimeSpan.FromMilliseconds(100);
                using (var client = Accept())
                {
                    WaitFor(() => driver.OperationState == OperationState.Connected);
                    // The enqueue runs on the driver's agent rather than on the test thread.
                    _agent.InvokeAsync(() => driver.Scheduler.Enqueue(new EncodableMessage(Encoding.ASCII.GetBytes("query\n"))));

                    // No answer: the scheduler times out and the driver turns Idle (not online).
                    WaitFor(() => driver.OperationState == OperationState.Idle);
                    Assert.False(driver.IsOnline());

                    // Any line from the peer, even an unrelated one, is expected to bring the
                    // driver back to Connected.
                    client.GetStream().Write(Encoding.ASCII.GetBytes("late\n"));
                    WaitFor(() => driver.OperationState == OperationState.Connected);
                }
            }
            finally
            {
                driver.Dispose();
            }
        }

        [Fact]
        public void AppliedSettingsReachTheDriverAndANewAddressReopensTheStream()
        {
            var other = new TcpListener(IPAddress.Loopback, 0);
            other.Start();
            var driver = CreateDriver("Async", new ProtocolTable(), Guid.NewGuid());
            try
            {
                using (Accept())
                {
                    WaitFor(() => driver.OperationState == OperationState.Connected);
                }

                driver.Settings.SetAddressList(new[] { "127.0.0.1:" + ((IPEndPoint)other.LocalEndpoint).Port });
                driver.Settings.SetSingleOption("Greeting", new Variant("again"));
                // Apply hands the changed address list and greeting to the driver; the test
                // expects a new connection to the other listener with the new greeting.
                driver.Settings.Apply();

                WaitFor(() => other.Pending());
                using (var client = other.AcceptTcpClient())
                {
                    client.ReceiveTimeout = 5000;
                    Assert.Equal("again", new System.IO.StreamReader(client.GetStream(), Encoding.ASCII).ReadLine());
                }
            }
            finally
            {
                driver.Dispose();
                other.Stop();
            }
        }
    }
}
