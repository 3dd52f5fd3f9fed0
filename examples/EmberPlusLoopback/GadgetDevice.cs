/*
 * GadgetDevice is a protocol driver whose content lives only in memory, so its decoder drops every
 * byte it is given. Its data sits in a GadgetModel, which builds a GadgetRoot on the driver's
 * logger and dispatcher. The model clears the new tree's dirty state before it hands the root that
 * dispatcher, so only later changes get published. GadgetRoot builds its parameters, function and
 * matrix in its constructor and keeps them in a child list. Its setter callbacks write incoming
 * values into the parameters they belong to, and dirty changes are queued to the dispatcher; the
 * driver forwards the model's change events through NotifyModelDataChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lanrotor.Common.Io;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Drivers.Extensions;
using Lanrotor.Protocol.Framework;
using Lanrotor.Protocol.Framework.Gadgets;
using Lanrotor.Protocol.Framework.Gadgets.Model;
using Lanrotor.Protocol.Framework.Routing;
using Lanrotor.Protocol.Scheduling;
using Function = Lanrotor.Protocol.Framework.Gadgets.Model.Function;
using Label = Lanrotor.Protocol.Framework.Routing.Label;

namespace EmberPlusLoopback
{
    /// <summary>
    /// A software device: a few parameters, a function and a 4x4 one-to-N router, held in a
    /// gadget device model on a virtual stream.
    /// </summary>
    public sealed class GadgetDevice : ProtocolWithDeviceModel<GadgetDevice.Message>
    {
        /// <summary>
        /// The fixed Guid gives the driver the same identity on every run, and the virtual stream
        /// type fits the decoder below, which never takes input.
        /// </summary>
        public static readonly ProtocolDescription Description =
            new ProtocolDescription(ProtocolDriverType.Consumer, new Guid("3B7E6C52-1A4D-4F0B-8E29-6D5C4B3A2F10"), 0)
            {
                ProtocolName = "Gadget",
                StreamType = StreamType.Virtual
            };

        private readonly GadgetModel _model;

        public GadgetDevice(CreateContext context)
            : base(context, new MessageSchedulerFactory<AsyncMessageScheduler>())
        {
            // The model and its event forwarding are set up before ApplySettingsAndRegister runs,
            // so anything that call sets off finds them in place.
            _model = new GadgetModel(this, Logger, Dispatcher);
            _model.ModelDataChanged += (sender, e) => NotifyModelDataChanged(e);
            ApplySettingsAndRegister();
        }

        /// <summary>
        /// The tree may only be used on the dispatcher; Loopback.OnDevice reaches it that way.
        /// </summary>
        public GadgetRoot Root => _model.Root;

        protected override IDeviceModel Model => _model;

        /// <summary>
        /// No message is ever decoded, so there is nothing to accept.
        /// </summary>
        protected override void OnAcceptOverride(CodecStream stream, Message message)
        {
        }

        protected override IMessageDecoder<CodecStream, Message> OnCreateDecoding()
        {
            // Each call builds a new decoder, which is possible because a decoder holds no state.
            return new Decoding();
        }

        /// <summary>
        /// A software device receives nothing on its stream.
        /// </summary>
        private sealed class Decoding : IMessageDecoder<CodecStream, Message>
        {
            /// <summary>
            /// Input is dropped without calling the handler, so no Message is ever produced.
            /// </summary>
            public void Parse(byte[] input, int offset, int length, CodecStream state, IMessageHandler<CodecStream, Message> handler)
            {
            }

            public void Discard()
            {
            }
        }

        public sealed class Message : DecodedMessage
        {
            /// <summary>
            /// With a private constructor and no factory, no Message can be created.
            /// </summary>
            private Message()
                : base(false, null)
            {
            }
        }
    }

    /// <summary>
    /// The device tree: name (string), gain (integer), level (real), mute (boolean), meter (integer
    /// stream), add (function) and router (4x4 one-to-N matrix).
    /// </summary>
    public sealed class GadgetRoot : RootNode<string>
    {
        /// <summary>
        /// Children are listed in the order Add is called, which gives numbers 1 to 7.
        /// </summary>
        private readonly List<IEntity> _children = new List<IEntity>();

        public GadgetRoot(SubscriptionManager manager)
            : base("gadget", manager)
        {
            // The locals are declared null first so the setter lambdas can capture them. Those
            // lambdas only run after the assignments below are done.
            Parameter<string, EntityAcceptContext, string> name = null;
            Parameter<long, EntityAcceptContext, long> gain = null;
            Parameter<double, EntityAcceptContext, double> level = null;
            Parameter<bool, EntityAcceptContext, bool> mute = null;
            // The name starts as "Gadget", and a set request stores the variant converted to a
            // string.
            name = Add(ParameterFactory.CreateString(this, new Identifier(1, "name"), manager)
                .With("Gadget").With((queue, value) => name.Value = value.AsString()).Finish());
            // Gain is limited to -64..64 and starts at 0. The formula strings are only attached as
            // properties, and the setter stores the value as received.
            Gain = gain = Add(ParameterFactory.CreateLong(this, new Identifier(2, "gain"), manager)
                .With(PropertyDataSet.Create(Property.ValueMin, -64L)).With(PropertyDataSet.Create(Property.ValueMax, 64L))
                .With(PropertyDataSet.Create(Property.FormulaRx, "$/2")).With(PropertyDataSet.Create(Property.FormulaTx, "$*2"))
                .With(0L).With((queue, value) => gain.Value = value.AsInt64()).Finish());
            Level = level = Add(ParameterFactory.CreateReal(this, new Identifier(3, "level"), manager)
                .With(0.5).With((queue, value) => level.Value = value.AsDouble()).Finish());
            mute = Add(ParameterFactory.CreateBool(this, new Identifier(4, "mute"), manager)
                .With(false).With((queue, value) => mute.Value = value.AsBool()).Finish());
            // Meter has no default and no setter, so only device code changes it, through the
            // Meter property.
            Meter = Add(ParameterFactory.CreateLongStream(this, new Identifier(5, "meter"), manager).Finish());

            // The function adds every argument as Int64, so a=2 and b=3 return one value, 5.
            // Enumerable.Sum over long is checked and throws OverflowException when the total does
            // not fit.
            Add(new Function(this, new Identifier(6, "add"),
                new FunctionDescriptor(
                    FunctionInvocator.CreateWithReturnValue((arguments, context) => new[] { new Variant(arguments.Sum(argument => argument.AsInt64())) }),
                    new[] { new FunctionItem("a", VariantType.Int64), new FunctionItem("b", VariantType.Int64) },
                    new[] { new FunctionItem("sum", VariantType.Int64) }),
                LogWriter.Default));

            // The simulated router answers each command with the route its target has afterwards:
            // one source, or none after a disconnect.
            var router = new MatrixCommandDispatcher((queue, operations, properties, context) =>
            {
                // Each operation becomes an absolute route: connecting target 2 to sources {1, 3}
                // yields target 2 <- {1}, and disconnecting target 0 yields target 0 <- {}.
                var tallies = operations
                    .Select(operation => new ConnectionOperation(
                        operation.Target,
                        operation.Type == ConnectionOperationType.Disconnect ? Enumerable.Empty<int>() : operation.Sources.Take(1),
                        ConnectionOperationType.Absolute))
                    .ToArray();
                // Router is the property assigned further down. This is fine because the
                // dispatcher only runs the lambda after construction, and the transaction groups
                // the accepted tallies into one change.
                using (new Transaction(Router))
                {
                    Router.Accept(tallies, context);
                }
            });
            // The matrix has 4 targets and 4 sources on layer 1. It carries its own identifier (1,
            // "router"), apart from the node number 7 it is added under.
            Router = OneToNMatrixFactory.Create(Layer.DefaultAt(1), 4, 4)
                .With(new Identifier(1, "router"))
                .With(router)
                .With(manager)
                .With(SignalType.Target, signal => Label.Create(signal))
                .With(SignalType.Source, signal => Label.Create(signal))
                .Create(this);
            // Indexes are zero-based, so labels run from "Out 1" and "In 1" up to "Out 4" and "In
            // 4".
            for (var index = 0; index < 4; index++)
            {
                Router.Accept(SignalType.Target, index, "Out " + (index + 1));
                Router.Accept(SignalType.Source, index, "In " + (index + 1));
            }
            Add(new MatrixNode<OneToNMatrix>(new Identifier(7, "router"), Router));
        }

        public Parameter<long, EntityAcceptContext, long> Gain { get; }

        public Parameter<double, EntityAcceptContext, double> Level { get; }

        public Parameter<long, EntityAcceptContext, long> Meter { get; }

        public OneToNMatrix Router { get; }

        /// <summary>
        /// Set once the tree is built and attached to its model; changes are published on it.
        /// </summary>
        internal IAgent Dispatcher { get; set; }

        protected override IEnumerable<IEntity> Children => _children;

        /// <summary>
        /// Add returns its argument so a child can be added and stored in one expression.
        /// </summary>
        private T Add<T>(T child) where T : IEntity
        {
            _children.Add(child);
            return child;
        }

        /// <summary>
        /// Changes made outside a transaction are published once the change in progress is done:
        /// the notification is queued on the dispatcher from another thread, since the agent runs
        /// work from its own thread at once.
        /// </summary>
        protected override void OnDirtyStateChanged(bool isDirty)
        {
            // The dispatcher is copied once so the null check and the queued lambda use the same
            // value.
            var dispatcher = Dispatcher;
            if (isDirty && dispatcher != null)
            {
                // IsDirty is checked again when the work runs, because a transaction or an earlier
                // notification may already have cleaned the tree. That way several changes in a
                // row publish only once.
                Task.Run(() => dispatcher.InvokeAsync(() =>
                {
                    if (((IEntity)this).IsDirty)
                    {
                        NotifyDirtyStateChanged();
                    }
                }));
            }
        }

        protected override void Visit(IEntityPropertyVisitor node, Property required)
        {
            // The root reports only its identifier, "gadget".
            node.AddPropertyIfRequired(required, Property.Identifier, ((IEntity)this).Identifier.Name);
        }

        /// <summary>
        /// The whole tree is built locally, so there is no directory to fetch.
        /// </summary>
        protected override void RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
        {
        }

        protected override void AcceptOverride(string state, IMessageQueue queue, EntityAcceptContext context)
        {
        }
    }

    internal sealed class GadgetModel : DeviceModel<string, EntityAcceptContext, GadgetRoot>
    {
        public GadgetModel(IDeviceModelProvider provider, ILogWriter logger, IAgent dispatcher)
            : base(provider, logger, (manager, log) => new GadgetRoot(manager))
        {
            // The tree starts clean, and only later changes are published.
            DirtyStateDiscard.Invoke(Root);
            // The dispatcher is set after the discard: while it is null, OnDirtyStateChanged
            // queues nothing, so the initial state is never published.
            Root.Dispatcher = dispatcher;
        }

        public override void Accept(string state, EntityAcceptContext context, IMessageQueue queue)
        {
            // The root's AcceptOverride ignores the state, so this has no effect.
            Root.Accept(state, queue, context);
        }
    }
}
