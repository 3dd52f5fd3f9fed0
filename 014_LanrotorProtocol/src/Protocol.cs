using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Io;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Impl;

namespace Lanrotor.Protocol
{
    /// <summary>
    /// Base of every driver. It hosts the driver's stream as described by its settings, decodes what
    /// arrives with the decoder from <see cref="OnCreateDecoding"/> and calls the overridable
    /// handlers on <see cref="Dispatcher"/>, in the order the stream events occurred. A derived
    /// type declares a public static <see cref="ProtocolDescription"/> field named Description and
    /// calls <see cref="ApplySettingsAndRegister"/> last in its constructor.
    /// </summary>
    public abstract class Protocol<TDecodedMessage> : IProtocol, IStreamWriter,
        IMessageHandler<CodecStream, TDecodedMessage>, IMessageDecoderFactory<CodecStream, TDecodedMessage>
        where TDecodedMessage : DecodedMessage
    {
        /// <summary>
        /// Settings whose change needs a new stream.
        /// </summary>
        private static readonly string[] s_streamSettings =
        {
            "AddressList", "StreamType", "ConfigurationOfSerialPort", "ConfigurationOfUdp", "BindingInterface"
        };

        private readonly object _sync = new object();
        private readonly HashSet<CodecStream> _connected = new HashSet<CodecStream>();
        private readonly ProtocolDescription _description;
        private readonly ISettings _settings;
        private readonly Guid _handle;
        private CodecStreamHost _host;
        private OperationState _state = OperationState.Disconnected;
        private bool _registered;
        private int _disposed;

        protected Protocol(CreateContext context)
        {
            Contract.ArgumentNotNull(context, nameof(context));

            _description = GetDescription(GetType());
            _handle = context.Handle;
            _settings = context.Settings;
            Dispatcher = context.Dispatcher;
            Logger = context.Logger;
        }

        public event EventHandler<OperationStateChangedEventArgs> OperationStateChanged;

        public Guid Handle => _handle;

        ProtocolDescription IProtocol.Description => _description;

        public Version Version => GetType().Assembly.GetName().Version;

        public ISettings Settings => _settings;

        public OperationState OperationState => _state;

        /// <summary>
        /// All handlers of this driver run on this agent.
        /// </summary>
        public Agent Dispatcher { get; private set; }

        protected ILogWriter Logger { get; private set; }

        public T QueryInterface<T>() where T : class, IProtocol
        {
            return this as T;
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }

            _settings.SettingsApplied -= Settings_SettingsApplied;

            if (_registered)
            {
                ProtocolManager.Unregister(this, Logger);
            }

            // The stream goes first, so nothing reaches the driver while it cleans up.
            DisposeHost();

            // The derived cleanup runs on the dispatcher; the call waits for it unless it already
            // runs there.
            Dispatcher.InvokeAsyncWithWaitHandle(DisposeWithinContext).AsyncWaitHandle.WaitOne();
            GC.SuppressFinalize(this);
        }

        public override string ToString()
        {
            return string.Format("{0}<{1}>", _description.ProtocolName ?? GetType().Name, _handle);
        }

        protected abstract void OnAccept(CodecStream stream, TDecodedMessage message);

        protected abstract IMessageDecoder<CodecStream, TDecodedMessage> OnCreateDecoding();

        protected virtual void OnStreamConnected(CodecStream stream)
        {
        }

        protected virtual void OnStreamDisconnected(CodecStream stream)
        {
        }

        protected virtual void OnSettingChanged(IReadOnlySettings settings, string option)
        {
        }

        protected virtual void DisposeWithinContext()
        {
        }

        /// <summary>
        /// Passes every current option to <see cref="OnSettingChanged"/>, opens the stream and adds
        /// the driver to <see cref="ProtocolManager"/>, which makes it visible to protocol tables.
        /// </summary>
        protected void ApplySettingsAndRegister()
        {
            foreach (var option in _settings.Options.ToArray())
            {
                OnSettingChanged(_settings, option);
            }

            CreateHost();
            _settings.SettingsApplied += Settings_SettingsApplied;

            _registered = true;
            ProtocolManager.Register(this, Logger);
        }

        /// <summary>
        /// Raises <see cref="OperationStateChanged"/> when the state differs from the current one.
        /// </summary>
        protected void SetOperationState(OperationState state)
        {
            if (_state != state)
            {
                _state = state;
                OperationStateChanged.Raise(this, OperationStateChangedEventArgs.Create(state, this));
            }
        }

        /// <summary>
        /// Drops the connection, and with it any partly decoded input; the stream connects again by
        /// itself.
        /// </summary>
        protected void Declassify()
        {
            Logger.Write(Severity.Warning, string.Format("{0} declassified its connection.\r\n", this));

            lock (_sync)
            {
                if (_host != null)
                {
                    _host.Disconnect();
                }
            }
        }

        private static ProtocolDescription GetDescription(Type type)
        {
            var field = type.GetField("Description", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return field.GetValue(null) as ProtocolDescription;
        }

        private void CreateHost()
        {
            var context = new StreamCreateContext();
            IPAddress binding;
            if (IPAddress.TryParse(_settings.BindingInterface ?? string.Empty, out binding))
            {
                context.BindingInterface = binding;
            }

            CodecStreamHost host;
            if (_description.Type == ProtocolDriverType.Provider)
            {
                // A provider accepts several consumers, each with its own node and decoder.
                host = new CodecStreamHostWithProxy<TDecodedMessage>(_description, _settings, this, this, Logger, context);
            }
            else
            {
                host = new CodecStreamHost<TDecodedMessage>(_description, _settings, this, OnCreateDecoding(), Logger, context);
            }

            host.StreamNodeConnected += Host_StreamNodeConnected;
            host.StreamNodeDisconnected += Host_StreamNodeDisconnected;
            if (host.IsProxy)
            {
                host.State.OperationStateChanged += HostState_OperationStateChanged;
                SetOperationState(host.State.OperationState);
            }

            lock (_sync)
            {
                _host = host;
            }
        }

        private void DisposeHost()
        {
            CodecStreamHost host;
            lock (_sync)
            {
                host = _host;
                _host = null;
            }

            if (host != null)
            {
                if (host.IsProxy)
                {
                    host.State.OperationStateChanged -= HostState_OperationStateChanged;
                }

                // Nodes still reported as disconnected while the host closes reach the driver.
                host.Dispose();
                host.StreamNodeConnected -= Host_StreamNodeConnected;
                host.StreamNodeDisconnected -= Host_StreamNodeDisconnected;
            }
        }

        private bool IsDisposed => Volatile.Read(ref _disposed) != 0;

        private void Host_StreamNodeConnected(CodecStream stream, string address)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (_connected.Add(stream))
                {
                    if (!IsProxyHost)
                    {
                        SetOperationState(OperationState.Connected);
                    }

                    OnStreamConnected(stream);
                }
            });
        }

        private void Host_StreamNodeDisconnected(CodecStream stream)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // A host may report a node twice (disconnect, then dispose); the driver hears it
                // once.
                if (_connected.Remove(stream))
                {
                    if (!IsProxyHost)
                    {
                        SetOperationState(OperationState.Disconnected);
                    }

                    OnStreamDisconnected(stream);
                }
            });
        }

        private bool IsProxyHost => _description.Type == ProtocolDriverType.Provider;

        private void HostState_OperationStateChanged(object sender, OperationStateChangedEventArgs e)
        {
            Dispatcher.InvokeAsync(() => SetOperationState(e.State));
        }

        private void Settings_SettingsApplied(object sender, SettingsAppliedEventArgs e)
        {
            var names = e.Names.ToArray();
            Dispatcher.InvokeAsync(() =>
            {
                if (IsDisposed)
                {
                    return;
                }

                foreach (var name in names)
                {
                    OnSettingChanged(_settings, name);
                }

                if (names.Intersect(s_streamSettings).Any())
                {
                    DisposeHost();
                    CreateHost();
                }
            });
        }

        void IMessageHandler<CodecStream, TDecodedMessage>.Accept(TDecodedMessage message, CodecStream state)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (!IsDisposed)
                {
                    // A message from the peer ends an Idle state left by a timeout.
                    if (_state == OperationState.Idle && !IsProxyHost)
                    {
                        SetOperationState(OperationState.Connected);
                    }

                    OnAccept(state, message);
                }
            });
        }

        IMessageDecoder<CodecStream, TDecodedMessage> IMessageDecoderFactory<CodecStream, TDecodedMessage>.Create()
        {
            return OnCreateDecoding();
        }

        void IStreamWriter.Write(StreamBuffer buffer)
        {
            lock (_sync)
            {
                // Writes before the stream exists or after disposal are dropped.
                if (_host != null)
                {
                    _host.Write(buffer);
                }
            }
        }
    }
}
