/*
 * Provides a driver with no wire traffic so that device models can run inside a real
 * ProtocolWithDeviceModel. Create builds settings from the shared description with the single
 * address "gadget" and passes them to the constructor. The constructor builds a GadgetModel,
 * forwards its ModelDataChanged to NotifyModelDataChanged, and only then applies settings and
 * registers. GadgetRoot keeps attached entities in a plain list, and GadgetModel supplies that
 * root through its factory. Subscriber is an empty ISubscriber used as a subscription key.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Io;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Threading;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework.Gadgets.Model;
using Lanrotor.Protocol.Framework.Routing;
using Lanrotor.Protocol.Scheduling;

namespace Tests.LanrotorProtocolFramework
{
    /// <summary>
    /// A software device driver as a host writes one: a ProtocolWithDeviceModel holding a gadget
    /// DeviceModel on a virtual stream.
    /// </summary>
    internal sealed class GadgetDriver : ProtocolWithDeviceModel<GadgetDriver.Message>
    {
        /// <summary>
        /// Declares a consumer driver on a virtual stream; every driver built by Create uses this
        /// description.
        /// </summary>
        public static readonly ProtocolDescription Description =
            new ProtocolDescription(ProtocolDriverType.Consumer, new Guid("6f1e2a0c-4b1d-4c55-9a43-1d0f0f7a2b01"), 2)
            {
                ProtocolName = "Gadget",
                StreamType = StreamType.Virtual
            };

        private readonly GadgetModel _model;

        private GadgetDriver(CreateContext context)
            : base(context, new MessageSchedulerFactory<AsyncMessageScheduler>())
        {
            // The model is built and its changes forwarded before ApplySettingsAndRegister, so
            // Model already returns it when registration runs.
            _model = new GadgetModel(this, Logger);
            _model.ModelDataChanged += (sender, e) => NotifyModelDataChanged(e);
            ApplySettingsAndRegister();
        }

        public static GadgetDriver Create(Guid handle, Agent dispatcher)
        {
            var settings = new Settings(Description);
            // One address is set, so the settings name a single device.
            settings.SetAddressList(new[] { "gadget" });
            return new GadgetDriver(new CreateContext(handle, dispatcher, settings, LogWriter.Default, null));
        }

        public GadgetModel Gadget => _model;

        protected override IDeviceModel Model => _model;

        /// <summary>
        /// Decoding produces no messages, so there is nothing to accept.
        /// </summary>
        protected override void OnAcceptOverride(CodecStream stream, Message message)
        {
        }

        protected override IMessageDecoder<CodecStream, Message> OnCreateDecoding()
        {
            return new Decoding();
        }

        /// <summary>
        /// A software device receives nothing on its stream.
        /// </summary>
        private sealed class Decoding : IMessageDecoder<CodecStream, Message>
        {
            public void Parse(byte[] input, int offset, int length, CodecStream state, IMessageHandler<CodecStream, Message> handler)
            {
            }

            public void Discard()
            {
            }
        }

        internal sealed class Message : DecodedMessage
        {
            /// <summary>
            /// The constructor is private and nothing in this driver creates a Message; it serves
            /// only as the driver's message type argument.
            /// </summary>
            private Message()
                : base(false, null)
            {
            }
        }
    }

    internal sealed class GadgetRoot : RootNode<string>
    {
        private readonly List<IEntity> _children = new List<IEntity>();

        public GadgetRoot(SubscriptionManager manager)
            : base("gadget", manager)
        {
        }

        /// <summary>
        /// Exposes the base class's SubscriptionManager so callers can pass it to ParameterFactory.
        /// </summary>
        public SubscriptionManager Manager => SubscriptionManager;

        /// <summary>
        /// Returns the child with its own type, so a caller can attach a parameter and keep its
        /// typed reference in one expression.
        /// </summary>
        public T Add<T>(T child) where T : IEntity
        {
            _children.Add(child);
            return child;
        }

        /// <summary>
        /// The base class sees exactly the entities attached through Add, in the order they were
        /// added.
        /// </summary>
        protected override IEnumerable<IEntity> Children => _children;

        protected override void Visit(IEntityPropertyVisitor node, Property required)
        {
        }

        protected override void RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
        {
        }

        protected override void AcceptOverride(string state, IMessageQueue queue, EntityAcceptContext context)
        {
        }
    }

    internal sealed class GadgetModel : DeviceModel<string, EntityAcceptContext, GadgetRoot>
    {
        public GadgetModel(IDeviceModelProvider provider, ILogWriter logger)
            : base(provider, logger, (manager, log) => new GadgetRoot(manager))
        {
        }

        public override void Accept(string state, EntityAcceptContext context, IMessageQueue queue)
        {
            // Forwards to the root with the queue and context in the root's argument order.
            Root.Accept(state, queue, context);
        }
    }

    internal sealed class Subscriber : ISubscriber
    {
    }
}
