/*
 * Checks that identifier and layer bindings follow gadget drivers registered in a ProtocolTable,
 * from the moment each driver is created until it is disposed. Two thread-based agents are used:
 * one is the bindings' dispatcher and the other runs the drivers. Binding event handlers write
 * short strings into a blocking queue, and Next reads them back in arrival order, so each
 * assertion checks exactly one event. Lookups on the bindings go through OnDispatcher, which runs
 * them on the dispatcher and waits for them to finish.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework;
using Lanrotor.Protocol.Framework.Binding;
using Lanrotor.Protocol.Framework.Gadgets.Model;
using Xunit;

namespace Tests.LanrotorProtocolFramework
{
    public sealed class BindingTests : IDisposable
    {
        /// <summary>
        /// Upper bound for every blocking wait in this class, so a missing event fails the test
        /// instead of hanging it.
        /// </summary>
        private static readonly TimeSpan s_wait = TimeSpan.FromSeconds(5);
        private readonly Agent _dispatcher = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.Default);
        private readonly Agent _drivers = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.Default);
        private readonly ProtocolTable _table = new ProtocolTable();
        private readonly BlockingCollection<string> _events = new BlockingCollection<string>();

        public void Dispose()
        {
            _table.Dispose();
            _drivers.Dispose();
            _dispatcher.Dispose();
        }

        private string Next()
        {
            string item;
            // TryTake blocks for up to s_wait; a timeout fails with the given message.
            Assert.True(_events.TryTake(out item, s_wait), "no binding event");
            return item;
        }

        private void OnDispatcher(Action action)
        {
            // The action runs on the dispatcher thread, so an exception there, including a failed
            // assertion, is caught and kept here. Assert.Null then fails the test on its own
            // thread; the wait result is asserted too, so an action that never finishes also
            // fails.
            Exception error = null;
            Assert.True(_dispatcher.InvokeAsyncWithWaitHandle(() =>
            {
                try { action(); } catch (Exception e) { error = e; }
            }).AsyncWaitHandle.WaitOne(s_wait));
            Assert.Null(error);
        }

        [Fact]
        public void DriversAreBoundByIdentifierAndByLayerWhileTheyAreLoaded()
        {
            // Passing true and the same dispatcher and table to both collections lets them see the
            // same registered drivers.
            using (var identifiers = new IdentifierBindings<string>(true, _dispatcher, _table))
            using (var layers = new LayerBindings<string>(true, _dispatcher, _table))
            {
                identifiers.BindingAdded += (sender, e) => _events.Add("added " + e.Binding.Identifier.Name);
                identifiers.BindingRemoved += (sender, e) => _events.Add("removed " + e.Binding.Identifier.Name);
                identifiers.ModelDataChanged += (sender, e) => _events.Add("changed " + e.Binding.Identifier.Name);
                layers.BindingAdded += (sender, e) => _events.Add("added layers " + e.Binding.LayerRange.Minimum + ".." + e.Binding.LayerRange.Maximum);
                layers.BindingRemoved += (sender, e) => _events.Add("removed layers");

                var mixerHandle = Guid.NewGuid();
                var routerHandle = Guid.NewGuid();
                // Each handle is registered with a value before its driver exists: a string for
                // the mixer and a number for the router.
                _table.Register(new Variant("mixer"), mixerHandle);
                _table.Register(new Variant(4), routerHandle);

                // Creating the driver for a registered handle is what produces the binding event,
                // so the event is read right after each Create.
                var mixer = GadgetDriver.Create(mixerHandle, _drivers);
                Assert.Equal("added mixer", Next());
                var router = GadgetDriver.Create(routerHandle, _drivers);
                // The router's value 4 produces a layer binding whose range is reported as 4 to 5.
                Assert.Equal("added layers 4..5", Next());

                OnDispatcher(() =>
                {
                    IdentifierBinding<string> binding;
                    Assert.True(identifiers.TryGetBinding("mixer", out binding));
                    Assert.Same(mixer, binding.Protocol);
                    Assert.True(identifiers.TryGetBinding(1, out binding));
                    LayerBinding<string> layer;
                    Layer local;
                    // Layer 5 lies in the router's range 4..5; its local index is 5 − 4 = 1, as
                    // asserted next. Layer 6 lies outside the range, so no binding is found.
                    Assert.True(layers.TryGetBinding(Layer.DefaultAt(5), out layer, out local));
                    Assert.Same(router, layer.Protocol);
                    Assert.Equal(1, local.Index);
                    Assert.False(layers.TryGetBinding(Layer.DefaultAt(6), out layer, out local));
                });

                // A change in a bound device model reaches the bindings on their dispatcher.
                Assert.True(_drivers.InvokeAsyncWithWaitHandle(() =>
                {
                    // The parameter is added and set on the drivers agent, which the driver was
                    // created with.
                    var root = mixer.Gadget.Root;
                    var gain = root.Add(ParameterFactory.CreateLong(root, new Identifier(1, "gain"), root.Manager).Finish());
                    // The value set inside this Transaction leads to a single "changed mixer"
                    // event on the identifier bindings.
                    using (new Transaction(root))
                    {
                        gain.Value = 3;
                    }
                }).AsyncWaitHandle.WaitOne(s_wait));
                Assert.Equal("changed mixer", Next());

                // Disposing a driver removes its binding, and each removal is read before the next
                // driver is disposed.
                mixer.Dispose();
                Assert.Equal("removed mixer", Next());
                router.Dispose();
                Assert.Equal("removed layers", Next());
                OnDispatcher(() =>
                {
                    IdentifierBinding<string> binding;
                    Assert.False(identifiers.TryGetBinding("mixer", out binding));
                    // After both removals, neither lookup nor the layer list holds anything.
                    Assert.Empty(layers.Bindings);
                });
            }
        }
    }
}
