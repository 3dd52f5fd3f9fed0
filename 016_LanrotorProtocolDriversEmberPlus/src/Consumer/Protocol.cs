/*
 * Ember+ consumer driver that keeps a device model in step with a remote provider. The constructor
 * builds the model around the shared invocation cache, forwards its change events and starts a
 * keep-alive timer. It then applies settings and registers. A stream connection triggers a root
 * directory request, and a disconnection discards the model tree. Decoded messages come back
 * through the visitor methods: keep-alive requests are answered directly on the stream, keep-alive
 * responses and provider state are ignored, and Ember messages are applied to the model inside a
 * transaction on the root. Immediate parameter handles allow setting a parameter by path without
 * going through the model.
 */
#region

using System;
using System.Linq;

using Ember.Framing.S101;
using Ember.Dtd.Glow;

using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Io;
using Lanrotor.Common.Io.Extensions;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Types;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Framework;
using Lanrotor.Protocol.Framework.Gadgets;
using Lanrotor.Protocol.Framework.Gadgets.Model;
using Lanrotor.Protocol.Framework.Immediate;

using Connection = Lanrotor.Protocol.Framework.Routing.Connection;
using Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands;
using Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;
using Lanrotor.Protocol.Scheduling;
using Lanrotor.Common.Threading;

#endregion

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer
{
    using Function = Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model.Function;
    using Parameter = Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model.Parameter;

    public sealed class Protocol : ProtocolWithDeviceModel<Message>, IImmediateDeviceModelAccess, IMessageVisitor<CodecStream, Unit>
    {
        

        /// <summary>
        /// Describes a consumer driver over TCP/IP with default port 9000 and a single Logging
        /// option that is off by default.
        /// </summary>
        public static readonly ProtocolDescription Description = new ProtocolDescription(ProtocolDriverType.Consumer, new Guid("BBCF316C-3ECF-4596-B09B-BE3369C0ECA9"), 0)
        {
            CompanyName = "Telvatra GmbH",
            Options = new ProtocolOption[]
            {
                ProtocolOption.CreateBool("Logging", false, "Enables or disables logging.", OptionFlags.None),
            },
            Port = 9000,
            ProtocolName = "Ember+ Consumer",
            SupportedDeviceNames = new string[] { "Any Ember+ capable devices." },
            StreamType = StreamType.TcpIp
        }; // End of 'Description' Field

        
        /// <summary>
        /// Passed to the model's root node, so function invocations are recorded in this one cache
        /// for the life of the protocol.
        /// </summary>
        private readonly InvocationCache<Function> _invocationCache = new InvocationCache<Function>();
        private readonly DeviceModel _model;
        private readonly AgentTimer _timer;

        public Protocol(CreateContext context)
            : base(context, new MessageSchedulerFactory<AsyncMessageScheduler>())
        {
            _model = new DeviceModel(this, base.Logger, _invocationCache);
            _model.ModelDataChanged += Model_ModelDataChanged;

            // First tick after 10 seconds, then every 10 seconds. A request is sent only while
            // online, and the encoded bytes are queued through the scheduler rather than written
            // to the stream.
            _timer = new AgentTimer(Dispatcher, "EmberPlus.Consumer.Timer", TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10),
                time => {
                                if (this.IsOnline()) {
                                    Transport.Encoding.EncodeKeepAliveRequest((buffer, offset, length) => {
                                                                        var message = new EncodableMessage(buffer, offset, length);
                                                                        Scheduler.Enqueue(message);
                                                                    });
                                }
                            }
                ); // End of AgentTimer

            // Runs last, after the model and the timer exist.
            ApplySettingsAndRegister();
        } // End of Protocol Constructor

        


        protected override IDeviceModel Model { get { return _model; } }

        protected override void OnAcceptOverride(CodecStream stream, Message message)
        {
            message.Accept(this, stream);
        }

        protected override void OnStreamConnected(CodecStream stream)
        {
            // Each new connection starts discovery again from the root of the tree.
            RequestGetDirectory(_model.Root);
            base.Logger.Write(Severity.Informational, "-- Connected.\r\n");
        } // End of OnStreamConnected Method

        protected override void OnStreamDisconnected(CodecStream stream)
        {
            // Clears the tree so that a later connection rebuilds it from fresh directory replies.
            _model.Root.Discard();
            base.Logger.Write(Severity.Informational, "-- Disconnected.\r\n");
        } // End of OnStreamDisconnected Method

        protected override void OnSettingChanged(IReadOnlySettings settings, string option) {}

        /// <summary>
        /// The base is disposed before the timer is stopped.
        /// </summary>
        protected override void DisposeWithinContext()
        {
            base.DisposeWithinContext();
            _timer.Dispose();
        } // End of DisposeWithinContext Method

        #region IProtocol Members

        

        protected override IMessageDecoder<CodecStream, Message> OnCreateDecoding()
        {
            return new Decoding<CodecStream>(base.Logger);
        } // End of OnCreateDecoding Method

        #endregion

        private void RequestGetDirectory(INode node) {
            node.RequestGetDirectory(base.Scheduler, GetDirectoryContext.Default);
        }

        private void Model_ModelDataChanged(object sender, ModelDataChangedEventArgs e) {
            base.NotifyModelDataChanged(e);
        }

        #region IImmediateDeviceModelAccess

        private sealed class ParameterHandle : IImmediateParameterHandle
        {
            

            public ParameterHandle(IMessageScheduler scheduler, int[] path)
            {
                _path = path;
                _scheduler = scheduler;
            }
            #region IImmediateParameterHandle Members

            /// <summary>
            /// Queues the write directly; the local model is updated only when the device reports
            /// the new value.
            /// </summary>
            void IImmediateParameterHandle.RequesetSetValue(Variant value)
            {
                _scheduler.Enqueue(new SetParameter(_path, value));
            }
            

            #endregion

            private readonly IMessageScheduler _scheduler;
            private readonly Int32[] _path;
        } // End of Class ParameterHandle

        /// <summary>
        /// Must run on the dispatcher thread. The identifier is resolved against the current tree
        /// and must name a Parameter, otherwise an argument error is raised. The handle keeps only
        /// the scheduler and the parameter path.
        /// </summary>
        IImmediateParameterHandle IImmediateDeviceModelAccess.CreateImmediateParameterHandle(ObjectIdentifier identifier)
        {
            Contract.ArgumentNotNull(identifier, "identifier");

            Contract.IsFalse<InvalidOperationException>(
                Dispatcher.IsInvokeRequired,
                () => new InvalidOperationException("This method must be called within the dispatcher.")
            );

            Parameter parameter = identifier.Lookup<Parameter>(_model.Root);

            Contract.Argument(parameter != null, "identifier");

            return new ParameterHandle(Scheduler, parameter.Path);
        }

        #endregion

        #region IMessageVisitor Members

        Unit IMessageVisitor<CodecStream, Unit>.Visit(KeepAliveRequestMessage message, CodecStream state)
        {
            // The response is written straight to the stream, bypassing the scheduler.
            Transport.Encoding.EncodeKeepAliveResponse((buffer, offset, length) => state.Write(new StreamBuffer(buffer, offset: offset, length: length)));
            return Unit.Ignore;
        } // End of Visit Method

        Unit IMessageVisitor<CodecStream, Unit>.Visit(KeepAliveResponseMessage message, CodecStream state)
        {
            return Unit.Ignore;
        } // End of Visit Method

        Unit IMessageVisitor<CodecStream, Unit>.Visit(ProviderStateMessage message, CodecStream state)
        {
            return Unit.Ignore;
        } // End of Visit Method

        Unit IMessageVisitor<CodecStream, Unit>.Visit(EmBerMessage message, CodecStream state)
        {
            // The Transaction on the root is disposed when Accept returns or throws.
            using (new Transaction(_model.Root))
                _model.Accept(message, EntityAcceptContext.Default, Scheduler);

            return Unit.Ignore;
        } // End of Visit Method

        #endregion
    } // End of Class Protocol
} // End of Namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer
