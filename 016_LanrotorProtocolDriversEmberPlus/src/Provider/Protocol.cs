#region

using System;
using System.Collections.Generic;
using System.Linq;

using Ember.Dtd.Glow;

using Lanrotor.Common;
using Lanrotor.Common.Io;
using Lanrotor.Common.Logging;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;
using Lanrotor.Protocol.Framework.Binding;

#endregion

namespace Lanrotor.Protocol.Drivers.EmberPlus.Provider
{
    /// <summary>
    /// Ember+ provider driver: serves the device models bound by name in the protocol table to
    /// every consumer connected to its TCP port, and sends the changes of those models to them.
    /// </summary>
    public sealed class Protocol : Protocol<Message>, IMessageVisitor<CodecStream, Unit>
    {
        /// <summary>
        /// Default TCP port is 9000; each connected consumer gets its own stream.
        /// </summary>
        public static readonly ProtocolDescription Description = new ProtocolDescription(ProtocolDriverType.Provider, new Guid("5D6B2C1E-8F3A-4A7B-9C0D-2E4F6A8B1C3D"), 0)
        {
            CompanyName = Consumer.Protocol.Description.CompanyName,
            Port = 9000,
            ProtocolName = "Ember+ Provider",
            SupportedDeviceNames = new string[] { "Any Ember+ capable consumers." },
            StreamType = StreamType.TcpIp
        }; // End of 'Description' Field

        private readonly Dictionary<CodecStream, StreamCache> _consumers = new Dictionary<CodecStream, StreamCache>();
        private readonly IdentifierBindings<Unit> _bindings;

        public Protocol(CreateContext context)
            : base(context)
        {
            // Device events are posted to this dispatcher as immutable snapshots, where the
            // bindings may be read.
            _bindings = new IdentifierBindings<Unit>(true, Dispatcher, context.Settings.ProtocolTable);
            _bindings.ModelDataChanged += Bindings_ModelDataChanged;

            ApplySettingsAndRegister();
        } // End of Protocol Constructor

        protected override void OnAccept(CodecStream stream, Message message)
        {
            message.Accept(this, stream);
        }

        protected override void OnStreamConnected(CodecStream stream)
        {
            _consumers[stream] = new StreamCache();
            Logger.Write(Severity.Informational, string.Format("-- Consumer {0} connected.\r\n", stream.Address));
        } // End of OnStreamConnected Method

        protected override void OnStreamDisconnected(CodecStream stream)
        {
            _consumers.Remove(stream);

            // Every device drops the subscriptions the consumer left behind.
            foreach (var binding in _bindings.Bindings)
            {
                DeviceModelRequest.Create(stream, SubscriptionContext.Empty, (model, queue, logger, context) => model.RequestUnsubscribe(stream, queue)).ApplyAsync(binding.Protocol);
            }

            Logger.Write(Severity.Informational, string.Format("-- Consumer {0} disconnected.\r\n", stream.Address));
        } // End of OnStreamDisconnected Method

        protected override void DisposeWithinContext()
        {
            _bindings.ModelDataChanged -= Bindings_ModelDataChanged;
            _bindings.Dispose();
            _consumers.Clear();
        } // End of DisposeWithinContext Method

        protected override IMessageDecoder<CodecStream, Message> OnCreateDecoding()
        {
            // One decoder per consumer, since the decoder keeps the state of a partial frame.
            return new Decoding<CodecStream>(Logger);
        } // End of OnCreateDecoding Method

        private static void Write(CodecStream stream, byte[] buffer, int offset, int length)
        {
            try
            {
                stream.Write(new StreamBuffer(buffer, offset, length));
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Each consumer gets the changed entities below the binding's number; stream parameters it
        /// knows by a stream identifier go into a stream collection instead.
        /// </summary>
        private void Bindings_ModelDataChanged(object sender, ProtocolBindings<IdentifierBinding<Unit>, Unit>.ModelDataChangedEventArgs e)
        {
            var data = e.EventArgs.EventData as EntityChangedEventData;
            if (data == null)
            {
                return;
            }

            var basePath = e.Binding.IsVisibleAsSingleNode ? ObjectIdentifier.Empty : new ObjectIdentifier(new[] { e.Binding.Identifier.Number });

            foreach (var consumer in _consumers)
            {
                var changes = new Changes(consumer.Value);
                data.Entity.Accept(changes, basePath);

                foreach (var root in changes.Roots)
                {
                    Transport.Encoding.Encode(root, (buffer, offset, length) => Write(consumer.Key, buffer, offset, length));
                }
            }
        } // End of Bindings_ModelDataChanged Method

        #region IMessageVisitor Members

        Unit IMessageVisitor<CodecStream, Unit>.Visit(EmBerMessage message, CodecStream state)
        {
            StreamCache cache;
            if (_consumers.TryGetValue(state, out cache))
            {
                Traverser<Unit>.Do(message.Root, _bindings, state, cache);
            }

            return Unit.Ignore;
        } // End of Visit Method

        Unit IMessageVisitor<CodecStream, Unit>.Visit(KeepAliveRequestMessage message, CodecStream state)
        {
            Transport.Encoding.EncodeKeepAliveResponse((buffer, offset, length) => Write(state, buffer, offset, length));
            return Unit.Ignore;
        } // End of Visit Method

        /// <summary>
        /// Keep-alive responses and provider-state messages are accepted and take no action.
        /// </summary>
        Unit IMessageVisitor<CodecStream, Unit>.Visit(KeepAliveResponseMessage message, CodecStream state)
        {
            return Unit.Ignore;
        } // End of Visit Method

        Unit IMessageVisitor<CodecStream, Unit>.Visit(ProviderStateMessage message, CodecStream state)
        {
            return Unit.Ignore;
        } // End of Visit Method

        #endregion

        /// <summary>
        /// Turns a snapshot of the changed entities into the Glow roots sent to one consumer. The
        /// state is the path of the visited entity's parent as the consumer sees it.
        /// </summary>
        private sealed class Changes : IEntityVisitor<ObjectIdentifier, Unit>
        {
            private readonly StreamCache _cache;
            private readonly List<Element> _elements = new List<Element>();
            private readonly List<StreamEntry> _streams = new List<StreamEntry>();
            private readonly List<ElementRoot> _results = new List<ElementRoot>();

            public Changes(StreamCache cache)
            {
                _cache = cache;
            }

            public IEnumerable<ElementRoot> Roots
            {
                get
                {
                    if (_elements.Count > 0)
                    {
                        yield return Root.Create(_elements);
                    }

                    if (_streams.Count > 0)
                    {
                        yield return Root.Create(_streams);
                    }

                    foreach (var result in _results)
                    {
                        yield return result;
                    }
                }
            }

            Unit IEntityVisitor<ObjectIdentifier, Unit>.Visit(INode entity, ObjectIdentifier state)
            {
                // A node that is dirty only because of its children is not sent itself.
                if (entity.DirtyFlags != Property.None)
                {
                    _elements.Add(Transform.Node.Create(state, entity, entity.DirtyFlags));
                }

                var path = state.Append(entity.Identifier.Number);
                foreach (var child in entity.Children)
                {
                    child.Accept(this, path);
                }

                return Unit.Ignore;
            }

            Unit IEntityVisitor<ObjectIdentifier, Unit>.Visit(IMatrixNode entity, ObjectIdentifier state)
            {
                // The changed crosspoints are the operations of the dirty state, one per changed
                // target with its full source list.
                var matrix = entity.Matrix;
                var element = Transform.Matrix.Create(state.Append(entity.Identifier.Number), matrix, ((IEntity)matrix).DirtyFlags & ~Property.MatrixConnections);
                var operations = matrix.GetDirtyState(false).ConnectionOperations.ToArray();
                if (operations.Length > 0)
                {
                    element.Connections = operations.Select(operation => new Ember.Dtd.Glow.Connection
                    {
                        Target = operation.Target,
                        Sources = operation.Sources.ToArray(),
                        Operation = Ember.Dtd.Glow.ConnectionOperation.Absolute,
                        Disposition = ConnectionDisposition.Tally
                    }).ToArray();
                }

                _elements.Add(element);
                return Unit.Ignore;
            }

            Unit IEntityVisitor<ObjectIdentifier, Unit>.Visit(IParameter entity, ObjectIdentifier state)
            {
                var parameter = Transform.Parameter.Create(state, entity, entity.DirtyFlags, _cache);

                int stream;
                if (_cache.IsKnownStream(entity, out stream) && parameter.Value != null)
                {
                    _streams.Add(new StreamEntry(stream, parameter.Value));
                }
                else
                {
                    _elements.Add(parameter);
                }

                return Unit.Ignore;
            }

            Unit IEntityVisitor<ObjectIdentifier, Unit>.Visit(IFunction entity, ObjectIdentifier state)
            {
                foreach (var result in entity.ResultCache.GetResults(false))
                {
                    _results.Add(Root.Create(result.Identifier, result.Success, result.Result.Select(value => Transform.Primitive.Value(value))));
                }

                return Unit.Ignore;
            }
        } // End of Class Changes
    } // End of Class Protocol
} // End of Namespace Lanrotor.Protocol.Drivers.EmberPlus.Provider
