using System;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;
using Lanrotor.Protocol;
using Consumer = Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Protocol;
using Provider = Lanrotor.Protocol.Drivers.EmberPlus.Provider.Protocol;

namespace EmberPlusLoopback
{
    /// <summary>
    /// The host's part: a protocol table binding the gadget device by name, the provider serving
    /// it on a port, and a consumer connected to that port. Each driver runs on its own agent.
    /// </summary>
    public sealed class Loopback : IDisposable
    {
        private readonly Agent _deviceAgent = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.ContinueOnUnhandledExceptions);
        private readonly Agent _providerAgent = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.ContinueOnUnhandledExceptions);
        private readonly Agent _consumerAgent = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.ContinueOnUnhandledExceptions);

        public Loopback(string address, int port, ILogWriter logger)
        {
            Table = new ProtocolTable();

            var deviceHandle = Guid.NewGuid();
            Table.Register(new Variant("gadget"), deviceHandle);
            var deviceSettings = new Settings(GadgetDevice.Description, Table);
            deviceSettings.SetAddressList(new[] { "gadget" });
            Device = new GadgetDevice(new CreateContext(deviceHandle, _deviceAgent, deviceSettings, logger, null));

            // The provider listens on the port its first address names, on the given interface.
            var providerSettings = new Settings(Provider.Description, Table);
            providerSettings.SetBindingInterface(address);
            providerSettings.SetAddressList(new[] { address + ":" + port });
            Provider = new Provider(new CreateContext(Guid.NewGuid(), _providerAgent, providerSettings, logger, null));

            // The provider's listener opens a few seconds after creation; the consumer starts once
            // it listens, so its first attempt to connect succeeds.
            var watch = Stopwatch.StartNew();
            while (!IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(endpoint => endpoint.Port == port) && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(20);
            }

            var consumerSettings = new Settings(Consumer.Description);
            consumerSettings.SetAddressList(new[] { address + ":" + port });
            Consumer = new Consumer(new CreateContext(Guid.NewGuid(), _consumerAgent, consumerSettings, logger, null));
        }

        public ProtocolTable Table { get; }

        public GadgetDevice Device { get; }

        public Provider Provider { get; }

        public Consumer Consumer { get; }

        /// <summary>
        /// Runs <paramref name="action"/> on the device's dispatcher and waits for it.
        /// </summary>
        public void OnDevice(Action<GadgetRoot> action)
        {
            _deviceAgent.InvokeAsyncWithWaitHandle(() => action(Device.Root)).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(5));
        }

        public void Dispose()
        {
            Consumer.Dispose();
            Provider.Dispose();
            Device.Dispose();
            Table.Dispose();
            _consumerAgent.Dispose();
            _providerAgent.Dispose();
            _deviceAgent.Dispose();
        }
    }
}
