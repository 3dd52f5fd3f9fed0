/*
 * Device model used by the driver tests. TestNode is a plain tree node whose constructor adds it
 * to its parent. SumFunction answers each invocation synchronously by inserting the sum of its
 * Int64 arguments into the result cache. TestModel builds the fixed tree the tests navigate by
 * number, and ModelDriver wraps a TestModel in a consumer driver on a virtual stream, so
 * DeviceModelRequests can run against it on the driver's scheduler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Io;
using Lanrotor.Common.Types;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Scheduling;
using Tests.LanrotorProtocol;

namespace Tests.LanrotorProtocolDrivers
{
    /// <summary>
    /// Plain node of a test device model.
    /// </summary>
    internal sealed class TestNode : INode
    {
        /// <summary>
        /// Kept in the order children were added, which fixes the traversal order the tests expect.
        /// </summary>
        private readonly List<IEntity> _children = new List<IEntity>();

        public TestNode(TestNode parent, int number, string name)
        {
            Parent = parent;
            Identifier = new Identifier(number, name);
            // Only the root passes null; every other node registers itself, so building a tree
            // needs no separate Add calls.
            if (parent != null)
            {
                parent.Add(this);
            }
        }

        public INode Parent { get; }

        public IEnumerable<IEntity> Children => _children;

        public Identifier Identifier { get; }

        public Property DirtyFlags => Property.None;

        public bool IsDirty { get; set; }

        public bool IsMutable => true;

        public void Add(IEntity child)
        {
            _children.Add(child);
        }

        /// <summary>
        /// Directory requests and property visits do nothing; the tests read the tree directly
        /// through Children.
        /// </summary>
        public void RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
        {
        }

        public void Visit(IEntityPropertyVisitor node, Property required)
        {
        }

        public TResult Accept<TState, TResult>(IEntityVisitor<TState, TResult> visitor, TState state)
        {
            // Double dispatch: selects the visitor's INode overload.
            return visitor.Visit(this, state);
        }
    }

    /// <summary>
    /// Answers every invocation at once with the sum of its arguments.
    /// </summary>
    internal sealed class SumFunction : Function
    {
        /// <summary>
        /// parent.Add places the function in the parent's Children, where traversal and Lookup find
        /// it.
        /// </summary>
        public SumFunction(TestNode parent, int number, string name) : base(parent, new Identifier(number, name))
        {
            parent.Add(this);
        }

        /// <summary>
        /// Declares one Int64 argument, yet RequestInvocation sums however many arguments arrive.
        /// </summary>
        public override IEnumerable<FunctionItem> Arguments => new[] { new FunctionItem("x", VariantType.Int64) };

        public override IEnumerable<FunctionItem> Result => new[] { new FunctionItem("sum", VariantType.Int64) };

        protected override void RequestInvocation(IMessageQueue queue, int identifier, IEnumerable<Variant> arguments, InvocationContext context)
        {
            // Reads each argument with AsInt64, sums them and stores a successful result under the
            // caller's identifier; for example, arguments 2 and 3 give the single value 5.
            InsertInvocationResult(new FunctionInvocationResult(identifier, true, new[] { new Variant(arguments.Sum(argument => argument.AsInt64())) }));
        }
    }

    /// <summary>
    /// Tree 1 { 1 a { 1 a1, 2 a2 }, 2 b { 1 sum() } }.
    /// </summary>
    internal sealed class TestModel : IDeviceModel
    {
        public TestModel()
        {
            // Numbers are only unique among siblings, which places a at 1.1, a2 at 1.1.2 and the
            // sum function at 1.2.1.
            var root = new TestNode(null, 1, "root");
            var a = new TestNode(root, 1, "a");
            new TestNode(a, 1, "a1");
            new TestNode(a, 2, "a2");
            var b = new TestNode(root, 2, "b");
            Sum = new SumFunction(b, 1, "sum");
            Root = root;
        }

        public INode Root { get; }

        public IFunction Sum { get; }

        public void RequestUnsubscribe(ISubscriber subscriber, IMessageQueue queue)
        {
        }
    }

    /// <summary>
    /// Device driver on a virtual stream that holds a <see cref="TestModel"/>.
    /// </summary>
    internal sealed class ModelDriver : ProtocolWithDeviceModel<LineMessage>
    {
        public static readonly ProtocolDescription Description = new ProtocolDescription(ProtocolDriverType.Consumer, new Guid("0E0C8A53-5E43-4C36-9D1B-8E51D8A1B003"), 1)
        {
            ProtocolName = "Model",
            StreamType = StreamType.Virtual
        };

        private readonly TestModel _model = new TestModel();

        public ModelDriver(CreateContext context) : base(context, new MessageSchedulerFactory<AsyncMessageScheduler>())
        {
            ApplySettingsAndRegister();
        }

        /// <summary>
        /// Re-exposes the protected scheduler so a test can compare it with the queue a request
        /// receives.
        /// </summary>
        public new IMessageScheduler Scheduler => base.Scheduler;

        protected override IDeviceModel Model => _model;

        /// <summary>
        /// Incoming line messages are ignored; the driver is only used for its model.
        /// </summary>
        protected override void OnAcceptOverride(CodecStream stream, LineMessage message)
        {
        }

        protected override IMessageDecoder<CodecStream, LineMessage> OnCreateDecoding()
        {
            return new LineDecoder();
        }
    }
}
