/*
 * End-to-end tests of the EmberPlus driver over TCP loopback. LoopbackFixture starts one provider
 * serving the gadget device and one consumer connected to it, waits for the connection and browses
 * the tree once. Every test in the class shares that pair, so assertions avoid values another test
 * changes. OnConsumer, MirroredValue and MirroredSources read the consumer's mirrored model by
 * path below the gadget root, OnDevice reads the device side, and WaitFor polls because changes
 * travel asynchronously in both directions. Several tests bypass the consumer and write raw frames
 * through a TcpClient to exercise keep-alive, framing errors and directory replies.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using EmberPlusLoopback;
using Lanrotor.Common.Io;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Types;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;
using Xunit;
using Encoding = Lanrotor.Protocol.Drivers.EmberPlus.Transport.Encoding;

namespace Tests.LanrotorProtocolDriversEmberPlus
{
    /// <summary>
    /// One provider serving the gadget device on a free 127.0.0.1 port and one consumer mirroring
    /// it, shared by the tests of <see cref="EmberPlusLoopbackTests"/>.
    /// </summary>
    public sealed class LoopbackFixture : IDisposable
    {
        public LoopbackFixture()
        {
            // Asks the OS for a free port, then releases it so the provider can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Loopback = new Loopback("127.0.0.1", Port, LogWriter.Default);
            // Connecting may take longer than WaitFor's default, so this allows up to 20 seconds.
            EmberPlusLoopbackTests.WaitFor(() => Loopback.Consumer.OperationState == OperationState.Connected, 20);
            // Browses the consumer once, with a 5-second limit, before any test reads the mirrored
            // entities.
            Mirror.Browse(Loopback.Consumer, TimeSpan.FromSeconds(5));
        }

        public int Port { get; }

        public Loopback Loopback { get; }

        public void Dispose()
        {
            // Closes the provider and consumer once, after the last test of the class.
            Loopback.Dispose();
        }
    }

    public sealed class EmberPlusLoopbackTests : IClassFixture<LoopbackFixture>
    {
        // The gadget is the first binding (1); its root node is 1 below it.
        private static readonly int[] Gadget = { 1, 1 };

        private readonly Loopback _loopback;
        private readonly int _port;

        public EmberPlusLoopbackTests(LoopbackFixture fixture)
        {
            _loopback = fixture.Loopback;
            _port = fixture.Port;
        }

        public static void WaitFor(Func<bool> condition, int seconds = 5)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 20 ms; the final assert fails the test if the deadline passes with the
            // condition still false.
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(seconds))
            {
                Thread.Sleep(20);
            }

            Assert.True(condition());
        }

        private T OnConsumer<T>(Func<IEntity, IMessageQueue, T> read, params int[] path)
        {
            // Mirror.Read runs the delegate against the consumer's model and passes the queue that
            // requests must go to; the path is appended to Gadget, so number 2 resolves to 1.1.2.
            return Mirror.Read(_loopback.Consumer, (model, queue) => read(Mirror.Find(model.Root, Gadget.Concat(path).ToArray()), queue));
        }

        private object MirroredValue(int number)
        {
            // Reads the Value property of the parameter with this number directly under the
            // gadget.
            return OnConsumer((entity, queue) => Mirror.PropertiesOf(entity)[Property.Value], number);
        }

        /// <summary>
        /// Runs read against the device's GadgetRoot through Loopback.OnDevice and returns the
        /// value it stored in result.
        /// </summary>
        private T OnDevice<T>(Func<GadgetRoot, T> read)
        {
            var result = default(T);
            _loopback.OnDevice(root => result = read(root));
            return result;
        }

        private int[] MirroredSources(int target)
        {
            // The matrix sits at 7.1 under the gadget; the sources of the target are copied to an
            // array so they can be compared.
            return OnConsumer((entity, queue) => ((IMatrixNode)entity).Matrix.GetTarget(target).Sources.ToArray(), 7, 1);
        }

        [Fact]
        public void ConsumerMirrorsTheProvidedTree()
        {
            var tree = Mirror.Read(_loopback.Consumer, (model, queue) => Mirror.Find(model.Root, Gadget)).Identifier;
            Assert.Equal("gadget", tree.Name);

            // Values other tests change are left out.
            var gain = OnConsumer((entity, queue) => Mirror.PropertiesOf(entity), 2);
            Assert.Equal(-64L, gain[Property.ValueMin]);
            Assert.Equal(64L, gain[Property.ValueMax]);
            Assert.Equal("$/2", gain[Property.FormulaRx]);
            Assert.Equal("$*2", gain[Property.FormulaTx]);
            Assert.Equal("Gadget", MirroredValue(1));
            Assert.Equal(false, MirroredValue(4));
            // Number 5 is the meter, a stream parameter, which the subscription tests use.
            Assert.Equal(true, OnConsumer((entity, queue) => Mirror.PropertiesOf(entity)[Property.IsStream], 5));

            var function = OnConsumer((entity, queue) => (IFunction)entity, 6);
            Assert.Equal("add", function.Identifier.Name);
            Assert.Equal(new[] { "a", "b" }, function.Arguments.Select(argument => argument.Name));
            Assert.Equal("sum", Assert.Single(function.Result).Name);

            // The matrix node holds the matrix at its layer number.
            var labels = OnConsumer((entity, queue) => ((IMatrixNode)entity).Matrix.Targets.Select(target => target.Label.Value).ToArray(), 7, 1);
            Assert.Equal(new[] { "Out 1", "Out 2", "Out 3", "Out 4" }, labels);
            // Source 2 is labelled "In 3", so the label text and the source number differ.
            Assert.Equal("In 3", OnConsumer((entity, queue) => ((IMatrixNode)entity).Matrix.GetSource(2).Label.Value, 7, 1));
        }

        [Fact]
        public void SettingAParameterChangesTheDeviceAndChangesOnTheDeviceReachTheConsumer()
        {
            // The request goes through the queue handed to the delegate; returning 0 only
            // satisfies OnConsumer's generic result.
            OnConsumer((entity, queue) => { ((IParameter)entity).RequestSetValue(queue, new Variant(5L)); return 0; }, 2);

            // The set first has to reach the device, and the change then has to come back to the
            // mirror, so both sides are awaited in turn.
            WaitFor(() => OnDevice(root => root.Gain.Value) == 5L);
            WaitFor(() => Equals(MirroredValue(2), 5L));

            // A change made on the device side, to parameter 3 (the level), has to reach the
            // mirror without any request from the consumer.
            _loopback.OnDevice(root => root.Level.Value = 0.75);
            WaitFor(() => Equals(MirroredValue(3), 0.75));
        }

        [Fact]
        public void InvokingAFunctionReturnsTheDevicesResult()
        {
            // The consumer reports a result with the change of its function.
            var results = new System.Collections.Concurrent.ConcurrentQueue<FunctionInvocationResult>();
            // For each model change, this searches every node under the changed root for functions
            // and queues their cached results; the concurrent queue is there because the event and
            // the polling happen on different threads.
            EventHandler<ModelDataChangedEventArgs> changed = (sender, e) =>
            {
                var root = ((EntityChangedEventData)e.EventData.MakeImmutable()).Entity;
                foreach (var function in Mirror.Nodes(root).SelectMany(node => node.Children).OfType<IFunction>())
                {
                    function.ResultCache.GetResults(false).ToList().ForEach(results.Enqueue);
                }
            };
            ((IDeviceModelProvider)_loopback.Consumer).ModelDataChanged += changed;
            try
            {
                // Invocation id 11 singles out this call's result among any others the handler
                // collects.
                OnConsumer((entity, queue) => { ((IFunction)entity).RequestInvocation(queue, 11, new[] { new Variant(2L), new Variant(3L) }, InvocationContext.Default); return 0; }, 6);

                WaitFor(() => results.Any(r => r.Identifier == 11));
                var result = results.Single(r => r.Identifier == 11);
                Assert.True(result.Success);
                Assert.Equal(5L, Assert.Single(result.Result).AsInt64());
            }
            finally
            {
                ((IDeviceModelProvider)_loopback.Consumer).ModelDataChanged -= changed;
            }
        }

        [Fact]
        public void ConnectingAndDisconnectingCrosspointsChangesTheDeviceAndTheMirror()
        {
            // Local helper that sends a single connection operation to the mirrored matrix at 7.1.
            void Connect(ConnectionOperationType type, int target, int source)
            {
                OnConsumer((entity, queue) =>
                {
                    ((IMatrixNode)entity).Matrix.RequestConnect(queue, new[] { new ConnectionOperation(target, source, type) }, ConnectionOperationContext.Default);
                    return 0;
                }, 7, 1);
            }

            // Connects source 2 to target 1, then checks that the device's router and the mirror
            // each hold just that source.
            Connect(ConnectionOperationType.Connect, 1, 2);
            WaitFor(() => OnDevice(root => root.Router.GetTarget(1).Sources.SequenceEqual(new[] { 2 })));
            WaitFor(() => MirroredSources(1).SequenceEqual(new[] { 2 }));

            Connect(ConnectionOperationType.Disconnect, 1, 2);
            WaitFor(() => !OnDevice(root => root.Router.GetTarget(1).Sources.Any()));
            WaitFor(() => MirroredSources(1).Length == 0);
        }

        [Fact]
        public void SubscribedStreamValuesArriveAndStopAfterUnsubscribing()
        {
            var subscriber = new Subscriber();
            // A subscription made through the consumer must reach the device's meter.
            OnConsumer((entity, queue) => { ((ISubscribable)entity).RequestSubscribe(queue, subscriber, SubscriptionContext.Empty); return 0; }, 5);
            WaitFor(() => OnDevice(root => ((ISubscribable)root.Meter).IsSubscribed));

            _loopback.OnDevice(root => root.Meter.Value = 42);
            WaitFor(() => Equals(MirroredValue(5), 42L));

            OnConsumer((entity, queue) => { ((ISubscribable)entity).RequestUnsubscribe(queue, subscriber, SubscriptionContext.Empty); return 0; }, 5);
            WaitFor(() => !OnDevice(root => ((ISubscribable)root.Meter).IsSubscribed));

            _loopback.OnDevice(root => root.Meter.Value = 43);
            // After unsubscribing, the device's 43 must not reach the mirror; the pause gives it
            // time to arrive if it were sent.
            Thread.Sleep(300);
            Assert.Equal(42L, MirroredValue(5));
        }

        [Fact]
        public void KeepAliveIsAnsweredAndADisconnectDropsTheConsumersSubscriptions()
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, _port);
                client.ReceiveTimeout = 5000;

                var expected = new List<byte>();
                // Encodes the exact keep-alive response bytes that the provider's answer is
                // compared with.
                Encoding.EncodeKeepAliveResponse((buffer, offset, length) => expected.AddRange(buffer.Skip(offset).Take(length)));

                // Bytes sent before the provider has taken the connection on are not decoded, so
                // the request is repeated until it is answered.
                var watch = Stopwatch.StartNew();
                // Resends the request every 200 ms until the response has arrived or 5 seconds
                // have passed.
                while (client.Available < expected.Count && watch.Elapsed < TimeSpan.FromSeconds(5))
                {
                    Encoding.EncodeKeepAliveRequest((buffer, offset, length) => client.GetStream().Write(buffer, offset, length));
                    Thread.Sleep(200);
                }

                var answer = new byte[expected.Count];
                var read = 0;
                // Read may return fewer bytes than asked for, so reading loops until the array is
                // full.
                while (read < answer.Length)
                {
                    read += client.GetStream().Read(answer, read, answer.Length - read);
                }

                Assert.Equal(expected, answer);

                // A raw Glow parameter at the meter's path, 1.1.5, carrying a Subscribe command,
                // which registers this connection itself as a subscriber.
                var meter = new Ember.Dtd.Glow.Parameter(Gadget.Concat(new[] { 5 }).ToArray(), new Ember.Dtd.Glow.Command(Ember.Dtd.Glow.CommandType.Subscribe));
                Encoding.Encode(Ember.Dtd.Glow.Root.Create(new[] { meter }), (buffer, offset, length) => client.GetStream().Write(buffer, offset, length));
                WaitFor(() => OnDevice(root => ((ISubscribable)root.Meter).IsSubscribed));
            }

            // Leaving the using block closes the socket; the provider then drops this connection's
            // subscription, so the meter ends up unsubscribed.
            WaitFor(() => !OnDevice(root => ((ISubscribable)root.Meter).IsSubscribed));
        }

        [Fact]
        public void ASetAfterACorruptFrameInTheSameWriteIsApplied()
        {
            // A keep-alive request with a wrong CRC, then a set of the level.
            var input = new List<byte> { 0xFE, 0x00, 0x0E, 0x01, 0x01, 0x00, 0x00, 0xFF };
            // A set of the level, parameter 3, to 0.25, appended after the corrupt frame so that
            // both are sent in one write.
            var level = new Ember.Dtd.Glow.Parameter(Gadget.Concat(new[] { 3 }).ToArray()) { Value = new Ember.Dtd.Glow.Value(0.25) };
            Encoding.Encode(Ember.Dtd.Glow.Root.Create(new[] { level }), (buffer, offset, length) => input.AddRange(buffer.Skip(offset).Take(length)));
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, _port);

                // As above, the write is repeated until the provider has taken the connection on.
                WaitFor(() =>
                {
                    // The whole buffer is written on every attempt; the level reaching 0.25 shows
                    // the provider skipped the bad frame and applied the set that followed.
                    client.GetStream().Write(input.ToArray(), 0, input.Count);
                    Thread.Sleep(200);
                    return OnDevice(root => root.Level.Value) == 0.25;
                });
            }
        }

        [Fact]
        public void AnEmptyDirectoryIsAnsweredWithAnEmptyNode()
        {
            // Matrix targets of the gadget have no parameters.
            var path = Gadget.Concat(new[] { 7, 2000, 1, 0 }).ToArray();
            // Collects every Glow node decoded from the provider's answers.
            var replies = new Replies();
            // A decoder on the test side parses the reply bytes the provider sends back.
            IMessageDecoder<object, Message> decoder = new Decoding<object>(LogWriter.Default);
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, _port);
                // A GetDirectory command for the target's path, asking for all fields.
                var request = new Ember.Dtd.Glow.Node(path, new Ember.Dtd.Glow.Command(Ember.Dtd.Glow.CommandType.GetDirectory, Ember.Dtd.Glow.DirFieldMask.All));

                // As above, the request is repeated until the provider answers.
                var watch = Stopwatch.StartNew();
                while (!replies.Nodes.Any(node => node.Path.SequenceEqual(path)) && watch.Elapsed < TimeSpan.FromSeconds(5))
                {
                    Encoding.Encode(Ember.Dtd.Glow.Root.Create(new[] { request }), (buffer, offset, length) => client.GetStream().Write(buffer, offset, length));
                    Thread.Sleep(200);
                    // Reads only the bytes already waiting and passes them to the decoder, which
                    // delivers each decoded message to Replies.Accept.
                    if (client.Available > 0)
                    {
                        var input = new byte[client.Available];
                        var length = client.GetStream().Read(input, 0, input.Length);
                        decoder.Parse(input, 0, length, null, replies);
                    }
                }
            }

            var reply = replies.Nodes.First(node => node.Path.SequenceEqual(path));
            // The answer for an empty directory is a node at the requested path with no identifier
            // and no children.
            Assert.Null(reply.Identifier);
            Assert.Empty(reply.Children);
        }

        [Fact]
        public void FramesCarryTheGlowDtd()
        {
            var frame = new List<byte>();
            Encoding.Encode(Ember.Dtd.Glow.Root.Create(new[] { new Ember.Dtd.Glow.Node(new[] { 1 }) }), (buffer, offset, length) => frame.AddRange(buffer.Skip(offset).Take(length)));

            // BOF, slot, message type, EmBER command, version, flags, then the DTD: 1 is Glow.
            Assert.Equal(new byte[] { 0xFE, 0x00, 0x0E, 0x00, 0x01, 0xC0, 0x01 }, frame.Take(7));
        }

        private sealed class Replies : IMessageHandler<object, Message>
        {
            public readonly List<Ember.Dtd.Glow.Node> Nodes = new List<Ember.Dtd.Glow.Node>();

            public void Accept(Message message, object state)
            {
                // A message that is not an EmBerMessage, or whose root is not an element
                // collection, adds no nodes.
                var root = (message as EmBerMessage)?.Root as Ember.Dtd.Glow.ElementCollection;
                Nodes.AddRange(root?.Elements?.OfType<Ember.Dtd.Glow.Node>() ?? Enumerable.Empty<Ember.Dtd.Glow.Node>());
            }
        }

        private sealed class Subscriber : ISubscriber
        {
        }
    }
}
