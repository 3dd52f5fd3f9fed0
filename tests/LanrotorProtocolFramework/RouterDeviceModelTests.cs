/*
 * Runs a RouterDeviceModel on a GadgetDriver with a 4-by-4 OneToNMatrix at layer 0 whose command
 * dispatcher simulates a router that answers at once. Connection requests reach that dispatcher,
 * which feeds absolute tallies back into the matrix inside a Transaction. The commit then updates
 * routes, raises Committed and publishes the model. Exclusive and summing adapters registered on
 * later layers wrap the same matrix, so routes and labels checked through an adapter come from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Threading;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework;
using Lanrotor.Protocol.Framework.Routing;
using Lanrotor.Protocol.Framework.Routing.Adapter;
using Xunit;
using Label = Lanrotor.Protocol.Framework.Routing.Label;
using Matrix = Lanrotor.Protocol.Framework.Routing.Matrix;

namespace Tests.LanrotorProtocolFramework
{
    public sealed class RouterDeviceModelTests : IDisposable
    {
        private readonly Agent _dispatcher = Agent.CreateThreadBasedAgent(TaskExecutionStrategy.Default);
        private readonly GadgetDriver _driver;
        private readonly RouterDeviceModel<Matrix> _model;
        private readonly OneToNMatrix _matrix;
        private readonly IMessageQueue _queue = MessageQueue.Default;
        /// <summary>
        /// Set inside the matrix factory, so it holds the manager the matrix was created with.
        /// </summary>
        private SubscriptionManager _manager;

        public RouterDeviceModelTests()
        {
            _driver = GadgetDriver.Create(Guid.NewGuid(), _dispatcher);
            _model = new RouterDeviceModel<Matrix>(_driver, "router", LogWriter.Default);
            // The simulated router answers each command with the route its target has afterwards.
            var router = new MatrixCommandDispatcher((queue, operations, properties, context) =>
            {
                // Each operation becomes an absolute tally for its target: a disconnect leaves no
                // source, and anything else keeps only its first source. For example, connect
                // target 0 to sources 3 and 1 yields target 0 fed by 3 alone.
                var tallies = operations
                    .Select(operation => new ConnectionOperation(
                        operation.Target,
                        operation.Type == ConnectionOperationType.Disconnect ? Enumerable.Empty<int>() : operation.Sources.Take(1),
                        ConnectionOperationType.Absolute))
                    .ToArray();
                // The lambda reads the _matrix field when it runs, which is after the constructor
                // has assigned it. Accepting inside a Transaction commits the tally.
                using (new Transaction(_matrix))
                {
                    _matrix.Accept(tallies, context);
                }
            });
            // Register returns the base Matrix type; the cast is needed for Accept and Committed.
            _matrix = (OneToNMatrix)_model.Register(Layer.DefaultAt(0), (parent, manager) =>
                OneToNMatrixFactory.Create(Layer.DefaultAt(0), 4, 4)
                    .With(router)
                    .With(_manager = manager)
                    .With(SignalType.Target, signal => Label.Create(signal))
                    .Create(parent));
        }

        public void Dispose()
        {
            _driver.Dispose();
            _dispatcher.Dispose();
        }

        /// <summary>
        /// Sends a single operation for one target through the matrix's normal request path.
        /// </summary>
        private void Connect(Matrix matrix, ConnectionOperationType type, int target, params int[] sources)
        {
            matrix.RequestConnect(_queue, new[] { new ConnectionOperation(target, sources, type) }, ConnectionOperationContext.Default);
        }

        /// <summary>
        /// Reads the target's current sources as an array for comparison.
        /// </summary>
        private static int[] Route(Matrix matrix, int target) => matrix.GetTarget(target).Sources.ToArray();

        [Fact]
        public void CrosspointChangesCommitInATransactionAndPublishTheMatrix()
        {
            var committed = 0;
            _matrix.Committed += (sender, e) => committed++;
            var published = new List<INode>();
            _model.ModelDataChanged += (sender, e) => published.Add(((EntityChangedEventData)e.EventData.MakeImmutable()).Entity);

            Connect(_matrix, ConnectionOperationType.Connect, 2, 1);

            Assert.Equal(new[] { 1 }, Route(_matrix, 2));
            // One connect request gives one commit, because the dispatcher confirms it in a single
            // transaction.
            Assert.Equal(1, committed);
            // The published snapshot has one child, the matrix node. Its dirty state holds the
            // confirmed operation, target 2 from source 1.
            var snapshot = Assert.IsAssignableFrom<IMatrixNode>(Assert.Single(Assert.Single(published).Children));
            var operation = Assert.Single(snapshot.Matrix.GetDirtyState(false).ConnectionOperations);
            Assert.Equal(2, operation.Target);
            Assert.Equal(new[] { 1 }, operation.Sources);
            // After publishing, the model is clean again.
            Assert.False(((IEntity)_model).IsDirty);

            Connect(_matrix, ConnectionOperationType.Disconnect, 2, 1);

            Assert.Empty(Route(_matrix, 2));
            // The disconnect adds a second commit and a second published snapshot.
            Assert.Equal(2, committed);
            Assert.Equal(2, published.Count);
        }

        [Fact]
        public void UnsubscribedListenerHearsNoLaterCommit()
        {
            var heard = 0;
            EventHandler<MatrixCommittedEventArgs> listener = (sender, e) => heard++;
            // The listener is subscribed through the manager the matrix was created with.
            _manager.Subscribe(_queue, listener);

            Connect(_matrix, ConnectionOperationType.Connect, 2, 1);
            _manager.Unsubscribe(listener);
            Connect(_matrix, ConnectionOperationType.Disconnect, 2, 1);

            // Only the connect made before Unsubscribe is heard.
            Assert.Equal(1, heard);
        }

        [Fact]
        public void ExclusiveAndSummingAdaptersConnectAndDisconnectThroughTheWrappedMatrix()
        {
            var exclusive = _model.Register(Layer.DefaultAt(1), (parent, manager) => new MatrixWithExclusiveMode(parent, Layer.DefaultAt(1), _matrix));
            var summing = _model.Register(Layer.DefaultAt(2), (parent, manager) => new MatrixWithSummingMode(parent, Layer.DefaultAt(2), _matrix));
            // Both adapters wrap _matrix, so each request through them ends in the same dispatcher
            // and route table.
            Assert.Equal("Layer 00 [Exclusive]", exclusive.Properties.Description);

            // Exclusive mode keeps the first source only.
            Connect(exclusive, ConnectionOperationType.Connect, 0, 3, 1);
            // The wrapped matrix and both adapters report the same single source.
            Assert.Equal(new[] { 3 }, Route(_matrix, 0));
            Assert.Equal(new[] { 3 }, Route(exclusive, 0));
            Assert.Equal(new[] { 3 }, Route(summing, 0));

            // Summing mode disconnects only the source it has confirmed.
            Connect(summing, ConnectionOperationType.Disconnect, 0, 1);
            // Source 1 was never routed to target 0, so disconnecting it leaves source 3 in place;
            // disconnecting 3 then empties the route.
            Assert.Equal(new[] { 3 }, Route(_matrix, 0));
            Connect(summing, ConnectionOperationType.Disconnect, 0, 3);
            Assert.Empty(Route(_matrix, 0));
            Assert.Empty(Route(exclusive, 0));

            Connect(summing, ConnectionOperationType.Connect, 1, 2);
            // A route made through the summing adapter is visible through the exclusive one.
            Assert.Equal(new[] { 2 }, Route(exclusive, 1));
            // An exclusive disconnect with no sources clears target 1 on the wrapped matrix.
            Connect(exclusive, ConnectionOperationType.Disconnect, 1);
            Assert.Empty(Route(_matrix, 1));
            Assert.Empty(Route(summing, 1));
        }

        [Fact]
        public void LabelsOfTheWrappedMatrixReachTheAdapters()
        {
            var exclusive = _model.Register(Layer.DefaultAt(1), (parent, manager) => new MatrixWithExclusiveMode(parent, Layer.DefaultAt(1), _matrix));

            // The label is set on the wrapped matrix inside a Transaction, and is then read
            // through the adapter's target 3.
            using (new Transaction(_matrix))
            {
                _matrix.Accept(SignalType.Target, 3, "Monitor");
            }

            Assert.Equal("Monitor", exclusive.GetTarget(3).Label.Value);
        }
    }
}
