/*
 * Tests schema matching, attribute-driven parameter properties and the caches on a gadget model
 * owned by a fresh driver. Model work runs on a thread-based dispatcher through OnDispatcher,
 * which waits for the action and brings any exception back as a failed assertion. Each test builds
 * its own entities under the model root, and Dispose tears down the driver before the dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework;
using Lanrotor.Protocol.Framework.Extensions;
using Lanrotor.Protocol.Framework.Gadgets;
using Lanrotor.Protocol.Framework.Gadgets.Extensions;
using Lanrotor.Protocol.Framework.Gadgets.Model;
using Lanrotor.Protocol.Framework.Routing;
using Xunit;
using Mirror = EmberPlusLoopback.Mirror;
using Function = Lanrotor.Protocol.Framework.Gadgets.Model.Function;

namespace Tests.LanrotorProtocolFramework
{
    public sealed class SchemaAndCacheTests : IDisposable
    {
        private static readonly TimeSpan s_wait = TimeSpan.FromSeconds(5);
        /// <summary>
        /// One dispatcher per test instance runs model calls and cache transfers; the driver is
        /// built on it.
        /// </summary>
        private readonly Agent _dispatcher = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.Default);
        private readonly GadgetDriver _driver;
        private readonly GadgetModel _model;

        public SchemaAndCacheTests()
        {
            _driver = GadgetDriver.Create(Guid.NewGuid(), _dispatcher);
            _model = _driver.Gadget;
        }

        /// <summary>
        /// The driver is disposed first because it was created on the dispatcher.
        /// </summary>
        public void Dispose()
        {
            _driver.Dispose();
            _dispatcher.Dispose();
        }

        private GadgetRoot Root => _model.Root;

        /// <summary>
        /// Runs the action on the dispatcher and waits up to five seconds. An exception thrown
        /// there is captured and reported by Assert.Null, so assertions inside the action fail the
        /// test.
        /// </summary>
        private void OnDispatcher(Action action)
        {
            Exception error = null;
            Assert.True(_dispatcher.InvokeAsyncWithWaitHandle(() =>
            {
                try { action(); } catch (Exception e) { error = e; }
            }).AsyncWaitHandle.WaitOne(s_wait));
            Assert.Null(error);
        }

        /// <summary>
        /// A test node with a fixed child list that reports a given schema identifier as its
        /// property. Its directory request and accept overrides do nothing.
        /// </summary>
        private sealed class SchemaNode : Node<string>
        {
            private readonly List<IEntity> _children = new List<IEntity>();
            private readonly string _schema;

            public SchemaNode(INode parent, Identifier identifier, SubscriptionManager manager, string schema)
                : base(parent, identifier, manager, false, Property.None)
            {
                _schema = schema;
            }

            /// <summary>
            /// Returns the child so that adding and keeping a reference can happen in one
            /// expression.
            /// </summary>
            public T Add<T>(T child) where T : IEntity
            {
                _children.Add(child);
                return child;
            }

            protected override IEnumerable<IEntity> Children => _children;

            protected override void Visit(IEntityPropertyVisitor node, Property required)
            {
                node.AddPropertyIfRequired(required, PropertyDataSet.Create(Property.SchemaIdentifier, _schema));
            }

            protected override void RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
            {
            }

            protected override void AcceptOverride(string state, IMessageQueue queue, EntityAcceptContext context)
            {
            }
        }

        /// <summary>
        /// Builds a string parameter with the given number and name, and uses the name as its
        /// initial value.
        /// </summary>
        private Parameter<string, EntityAcceptContext, string> Text(INode parent, int number, string name)
        {
            return ParameterFactory.CreateString(parent, new Identifier(number, name), Root.Manager).With(name).Finish();
        }

        [Fact]
        public void SchemaDetectionCompletesOnceTheRequiredEntriesArePresentAndThenReportsChanges()
        {
            var device = Root.Add(new SchemaNode(Root, new Identifier(1, "device"), Root.Manager, SchemaDefinitions.Identity.Identifier));
            var product = device.Add(Text(device, 1, "product"));
            device.Add(Text(device, 2, "company"));
            var completed = 0;

            OnDispatcher(() =>
            {
                // The schema instance is created and fed on the dispatcher, and SchemaComplete is
                // counted each time it fires.
                var instance = SchemaDefinitions.Identity.CreateInstanceAt(_dispatcher, device);
                instance.SchemaComplete += (sender, e) => completed++;

                // "device" holds only product and company here, so the Identity schema is not yet
                // satisfied.
                instance.AcceptFromBasePath(device, new SchemaContext());
                Assert.False(instance.IsComplete);

                // Adding "version" gives the schema all it needs: the instance and the context
                // both become complete and SchemaComplete fires once. "serial" is optional, so
                // looking it up gives a null entity.
                device.Add(Text(device, 3, "version"));
                var context = new SchemaContext();
                instance.AcceptFromBasePath(device, context);
                Assert.True(instance.IsComplete);
                Assert.True(context.IsComplete);
                Assert.Equal(1, completed);
                Assert.Same(product, instance.Get(new[] { "product" }, 0, 1).Entity);
                Assert.Null(instance.Get(new[] { "serial" }, 0, 1).Entity);

                // Passing true on a later pass reports the changed product value as the only dirty
                // entry, flagged Property.Value. SchemaComplete does not fire again.
                product.Value = "console";
                var update = new SchemaContext();
                instance.AcceptFromBasePath(device, update, true);
                var dirty = Assert.Single(update.DirtyEntities);
                Assert.Same(product, dirty.Item1.Entity);
                Assert.Equal(Property.Value, dirty.Item2);
                Assert.Equal(1, completed);
            });
        }

        [Fact]
        public void SchemaDefinitionIsWrittenAsXml()
        {
            var xml = new System.Text.StringBuilder();
            SchemaDefinitions.Identity.ToXml(xml);

            var document = System.Xml.Linq.XDocument.Parse(xml.ToString());
            var identifiers = document.Descendants().Where(element => element.Name.LocalName == "Identifier").Select(element => element.Value);
            // OrderBy is stable, so the schema identifier moves to the front and the entry names
            // keep their written order.
            Assert.Equal(new[] { SchemaDefinitions.Identity.Identifier, "product", "company", "version", "serial", "role" }, identifiers.OrderBy(name => name == SchemaDefinitions.Identity.Identifier ? 0 : 1));
        }

        private sealed class Mixer
        {
            /// <summary>
            /// The attribute strings are converted by GetPropertyDataSets; the assertions below
            /// show "-10" and "10" becoming longs and "0.5" becoming a double.
            /// </summary>
            [ParameterProperty(Description = "Gain", MinValue = "-10", MaxValue = "0.5", Factor = "10", Format = "%.1f dB", IsWriteable = true)]
            public int Gain { get; set; }
        }

        [Fact]
        public void ParameterPropertiesComeFromAttributes()
        {
            var sets = new Mixer().GetPropertyDataSets(nameof(Mixer.Gain));
            var gain = ParameterFactory.CreateLong(Root, new Identifier(1, "gain"), Root.Manager).With(sets).Finish();

            var reported = Mirror.PropertiesOf(gain);
            Assert.Equal("Gain", reported[Property.Description]);
            Assert.Equal(-10L, reported[Property.ValueMin]);
            Assert.Equal(0.5, reported[Property.ValueMax]);
            Assert.Equal(10L, reported[Property.ValueFactor]);
            Assert.Equal("%.1f dB", reported[Property.ValueFormat]);
            Assert.Equal(true, reported[Property.IsWriteable]);
            // Naming a property limits the result to that property's data set.
            Assert.Equal(new[] { Property.ValueMax }, new Mixer().GetPropertyDataSets(nameof(Mixer.Gain), Property.ValueMax).Select(set => set.Property));
        }

        [Fact]
        public void ParameterCacheSendsOnlyTheLatestValueOfABurst()
        {
            var sent = new BlockingCollection<long>();
            using (var cache = new ParameterCache(_dispatcher))
            {
                ((IParameterCache)cache).TransferDelay = TimeSpan.FromMilliseconds(20);
                var gain = ParameterFactory.CreateLong(Root, new Identifier(1, "gain"), Root.Manager)
                    .With(cache)
                    .With((queue, value) => sent.Add(value.AsInt64()))
                    .Finish();

                OnDispatcher(() =>
                {
                    for (var value = 1L; value <= 3; value++)
                    {
                        ((IParameter)gain).RequestSetValue(MessageQueue.Default, new Variant(value));
                    }
                });

                long first;
                Assert.True(sent.TryTake(out first, s_wait));
                // Only the last value, 3, goes out, and nothing follows within 200 ms.
                Assert.Equal(3L, first);
                long second;
                Assert.False(sent.TryTake(out second, TimeSpan.FromMilliseconds(200)));
            }
        }

        [Fact]
        public void InvocationCacheDiscardsExpiredInvocations()
        {
            var function = new Function(Root, new Identifier(1, "reset"),
                new FunctionDescriptor(FunctionInvocator.Create((arguments, context) => { }), new FunctionItem[0], new FunctionItem[0]),
                LogWriter.Default);
            var cache = new InvocationCache<Function>();
            cache.Enqueue(1, function);
            // An id can be queued only once while it is pending.
            Assert.Throws<InvalidOperationException>(() => cache.Enqueue(1, function));

            // Nothing is older than one hour. After a 30 ms sleep the 20 ms limit expires id 1 and
            // returns it.
            Assert.Empty(cache.DiscardExpiredInvocations(TimeSpan.FromHours(1)));
            Thread.Sleep(30);
            var expired = Assert.Single(cache.DiscardExpiredInvocations(TimeSpan.FromMilliseconds(20)));
            Assert.Equal(1, expired.Item1);

            Function pending;
            // The discarded invocation can no longer be dequeued, but its id can be queued again.
            Assert.False(cache.TryDequeue(1, out pending));
            cache.Enqueue(1, function);
            Assert.True(cache.TryDequeue(1, out pending));
            Assert.Same(function, pending);
        }

        [Fact]
        public void EnumerationProviderAndIdentifierCacheAnswerLookups()
        {
            var provider = new EnumerationProvider(new[] { new EnumerationEntry("high", 5), new EnumerationEntry("low", 2) });
            EnumerationEntry entry;
            Assert.True(provider.TryGet(2, out entry));
            Assert.Equal("low", entry.Name);
            Assert.False(provider.TryGet(3, out entry));
            // Indexes 0 through 5 cover the largest value, 5. Index 2 holds "low", index 5 holds
            // "high", and the gaps get the filler "-".
            Assert.Equal(new[] { "-", "-", "low", "-", "-", "high" }, provider.ToConsecutiveCollection("-"));
            // Parse reads "value,name", so "3,Auto" gives value 3 and name "Auto".
            Assert.Equal(new EnumerationEntry("Auto", 3), EnumerationEntry.Parse("3,Auto"));
            IEnumerationProvider extended = provider;
            // Setting Enumeration through the interface replaces the list, and the provider lists
            // entries in insertion order.
            extended.Enumeration = extended.Enumeration.Concat(new[] { new EnumerationEntry("auto", 3) });
            Assert.Equal(new[] { "high", "low", "auto" }, provider.Select(e => e.Name));

            // Numbers are handed out from 1 in order of first request, with each name passed
            // through the function. Asking again for "a" returns the same identifier with isNew
            // false.
            var identifiers = new IdentifierCache<string>(name => name.ToUpperInvariant());
            bool isNew;
            Assert.Equal(new Identifier(1, "A"), identifiers.Get("a", out isNew));
            Assert.True(isNew);
            Assert.Equal(new Identifier(2, "B"), identifiers.Get("b"));
            Assert.Equal(new Identifier(1, "A"), identifiers.Get("a", out isNew));
            Assert.False(isNew);
        }
    }
}
