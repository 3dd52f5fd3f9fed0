/*
 * Tests of device model building blocks, all run against TestModel. They cover ObjectIdentifier
 * parsing, ordering, ancestry and lookup; pre-order and breadth-first traversal with an optional
 * node predicate; DeviceModelRequest dispatch through a ModelDriver; and the invocation result
 * cache of a function. PathRecorder is the visitor the traversal tests use: it turns every visited
 * entity back into its dotted path, so visit orders can be compared as strings. Subscriber is an
 * empty ISubscriber that only serves as an identity to pass along and compare.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lanrotor.Common;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Drivers.Extensions;
using Xunit;

namespace Tests.LanrotorProtocolDrivers
{
    public sealed class DeviceModelTests
    {
        private sealed class Subscriber : ISubscriber
        {
        }

        /// <summary>
        /// Records the path of every visited entity.
        /// </summary>
        private sealed class PathRecorder : IEntityVisitor<TraverseContext, Unit>
        {
            public readonly List<string> Paths = new List<string>();

            private Unit Record(IEntity entity)
            {
                // Builds the identifier from the entity's place in the tree; for example, the sum
                // function yields "1.2.1".
                Paths.Add(new ObjectIdentifier(entity).ToString());
                return Unit.Ignore;
            }

            public Unit Visit(INode entity, TraverseContext state) => Record(entity);

            public Unit Visit(IMatrixNode entity, TraverseContext state) => Record(entity);

            public Unit Visit(IParameter entity, TraverseContext state) => Record(entity);

            public Unit Visit(IFunction entity, TraverseContext state) => Record(entity);
        }

        [Fact]
        public void ObjectIdentifiersParseFormatCompareAndResolve()
        {
            var model = new TestModel();
            var path = ObjectIdentifier.Parse("1.2.1");

            // AsArray holds the numbers in path order, root first.
            Assert.Equal(new[] { 1, 2, 1 }, path.AsArray);
            Assert.Equal("1.2.1", path.ToString());
            Assert.True(path == new ObjectIdentifier(1, 2, 1));
            Assert.Equal(new ObjectIdentifier(1, 2, 1).GetHashCode(), path.GetHashCode());
            Assert.False(path.Equals(ObjectIdentifier.Parse("1.2")));
            // The expected order shows that shorter identifiers sort first and that equal lengths
            // compare number by number: "9" (one level) comes before "1.1" and "1.2" (two levels),
            // and those come before "1.2.1".
            Assert.Equal(new[] { "9", "1.1", "1.2", "1.2.1" },
                new[] { "1.2.1", "1.2", "9", "1.1" }.Select(ObjectIdentifier.Parse).OrderBy(id => id).Select(id => id.ToString()));
            Assert.True(ObjectIdentifier.Parse("1.2").IsParentOf(path));
            // An identifier is not its own parent; IsDirectChildOf is true for 1.2 but false for
            // 1, which is two levels up.
            Assert.False(path.IsParentOf(path));
            Assert.True(path.IsDirectChildOf(ObjectIdentifier.Parse("1.2")));
            Assert.False(path.IsDirectChildOf(ObjectIdentifier.Parse("1")));

            // Lookup walks from the root by number: 1 is the root, 2 is its child b, and 1 is the
            // sum function under b.
            Assert.Same(model.Sum, path.Lookup(model.Root));
            Assert.Equal(path, new ObjectIdentifier(model.Sum));
            // The root has no child numbered 3, so Lookup yields null.
            Assert.Null(ObjectIdentifier.Parse("1.3").Lookup(model.Root));
        }

        [Fact]
        public void PreOrderAndBreadthVisitTheModelInTheirOrder()
        {
            var model = new TestModel();

            var preOrder = new PathRecorder();
            Traverse.Do(model.Root, preOrder, TraverseType.PreOrder, TraverseContext.Create());
            // Pre-order visits a node before its children, and children in the order they were
            // added.
            Assert.Equal(new[] { "1", "1.1", "1.1.1", "1.1.2", "1.2", "1.2.1" }, preOrder.Paths);

            var breadth = new PathRecorder();
            Traverse.Do(model.Root, breadth, TraverseType.Breadth, TraverseContext.Create());
            // Breadth-first visits every entity of one depth before going one level deeper.
            Assert.Equal(new[] { "1", "1.1", "1.2", "1.1.1", "1.1.2", "1.2.1" }, breadth.Paths);

            // A node whose predicate fails is visited, its children are not.
            var pruned = new PathRecorder();
            Traverse.Do(model.Root, pruned, TraverseType.PreOrder, TraverseContext.Create(node => node.Identifier.Name != "a"));
            // Node "a" is 1.1: it appears in the list, but 1.1.1 and 1.1.2 do not.
            Assert.Equal(new[] { "1", "1.1", "1.2", "1.2.1" }, pruned.Paths);
        }

        [Fact]
        public void DeviceModelRequestRunsOnTheDriversDispatcherWithItsModel()
        {
            using (var agent = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.ContinueOnUnhandledExceptions))
            using (var table = new ProtocolTable())
            {
                var context = new CreateContext(Guid.NewGuid(), agent, new Settings(ModelDriver.Description, table), LogWriter.Default, null);
                var driver = new ModelDriver(context);
                try
                {
                    var subscriber = new Subscriber();
                    var done = new ManualResetEventSlim();
                    INode root = null;
                    IMessageQueue queue = null;
                    var onDispatcher = false;
                    DeviceModelRequest request = null;

                    // The callback receives the driver's model, the queue it runs on, a logger and
                    // a request context; the test stores them for the asserts after the wait.
                    request = DeviceModelRequest.Create(subscriber, null, (model, q, logger, requestContext) =>
                    {
                        root = model.Root;
                        queue = q;
                        // IsInvokeRequired is false on the agent's own thread, so this records
                        // whether the callback ran on the driver's dispatcher.
                        onDispatcher = !agent.IsInvokeRequired;
                        Assert.Same(request, requestContext.Request);
                        done.Set();
                    });
                    // Returns before the callback runs, hence the wait on done below.
                    request.ApplyAsync(driver);

                    Assert.True(done.Wait(5000));
                    Assert.True(onDispatcher);
                    // The queue handed to the callback is the driver's scheduler, which
                    // ModelDriver exposes publicly for this comparison.
                    Assert.Same(driver.Scheduler, queue);
                    Assert.Equal("root", root.Identifier.Name);
                    Assert.Same(subscriber, request.Subscriber);
                    // A null subscription context passed to Create shows up as
                    // SubscriptionContext.Empty.
                    Assert.Same(SubscriptionContext.Empty, request.SubscriptionContext);
                }
                finally
                {
                    driver.Dispose();
                }
            }
        }

        [Fact]
        public void InvocationResultsAreCachedUntilRetrievedAndMarkTheParentDirty()
        {
            var model = new TestModel();
            var parent = model.Sum.Parent;

            // Sum answers at once, so the two invocations with ids 5 and 6 leave two cached
            // results: 2 + 3 = 5, and 4.
            model.Sum.RequestInvocation(MessageQueue.Default, 5, new[] { new Variant(2L), new Variant(3L) }, InvocationContext.Default);
            model.Sum.RequestInvocation(MessageQueue.Default, 6, new[] { new Variant(4L) }, InvocationContext.Default);

            // Inserting a result marks both the function and its parent node dirty.
            Assert.True(parent.IsDirty);
            Assert.True(model.Sum.IsDirty);

            // GetResults(true) empties the cache, which then reads as empty and clears the
            // function's dirty flag; results come out in insertion order.
            var results = model.Sum.ResultCache.GetResults(true).ToArray();
            Assert.Equal(new[] { 5, 6 }, results.Select(result => result.Identifier));
            Assert.Equal(5L, results[0].Result.Single().AsInt64());
            Assert.Equal(4L, results[1].Result.Single().AsInt64());
            Assert.True(model.Sum.ResultCache.IsEmpty);
            Assert.False(model.Sum.IsDirty);
        }
    }
}
