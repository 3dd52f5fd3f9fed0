/*
 * Decodes framed Ember+ input into Message objects by relaying the events of an Ember Reader.
 * Parse stores the caller's state and handler in fields before feeding bytes to the reader,
 * because the event handlers read them from there. Each reader event is wrapped in the matching
 * message type and passed to the handler. A DecodingException is not rethrown: the reader is
 * discarded and a warning with the input bytes in hex is logged if warnings are enabled. Discard
 * resets the reader and clears the state and handler.
 */
using System;
using Ember.Ber;
using Ember.Dtd.Glow;
using Ember.Framing.S101;
using Lanrotor.Common.Logging;
using Severity = Lanrotor.Common.Logging.Severity;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Transport
{
    public sealed class Decoding<TState> : IMessageDecoder<TState, Message> where TState : class
    {
        public Decoding(ILogWriter logger)
        {
            _logger = logger;
            _reader.DocumentTypeDefinitionReady += Reader_DocumentTypeDefinitionReady;
            _reader.KeepAliveRequest += Reader_KeepAliveRequest;
            _reader.KeepAliveResponse += Reader_KeepAliveResponse;
            _reader.ProviderState += Reader_ProviderState;
        }

        void IMessageDecoder<TState, Message>.Discard()
        {
            _reader.Discard();
            _state = null;
            _handler = null;
        }

        void IMessageDecoder<TState, Message>.Parse(byte[] input, int offset, int length, TState state, IMessageHandler<TState, Message> handler)
        {
            // These must be set before parsing, so that events raised for this input go to this
            // call's handler and state.
            _state = state;
            _handler = handler;
            try
            {
                _reader.Parse(input, offset, length);
            }
            catch (DecodingException x)
            {
                // Drops the reader's buffered content after a failure, so later input is not
                // parsed together with the bytes that failed.
                _reader.Discard();
                if (_logger.IsEnabled(Severity.Warning))
                {
                    var reason = $@"{x.TargetSite.ReflectedType.FullName} -- {x.Message}";
                    // The dump covers only the bytes given to this call, from offset for length
                    // bytes.
                    var report = string.Format("Failed to decode message:\r\n" + "{0}\r\n" + "{1}", reason, BitConverter.ToString(input, offset, length).Replace(" - ", "; "));
                    _logger.Write(Severity.Warning, report);
                }
            }
        }

        private void Accept(IMessageHandler<TState, Message> handler, TState state, Message message)
        {
            // After Discard the handler is null, and messages are then dropped without notice.
            handler?.Accept(message, state);
        }

        private void Reader_ProviderState(object sender, Reader<ElementRoot, Reader>.ProviderStateEventArgs e)
        {
            // Only the Active provider state maps to true, and every other state maps to false.
            Accept(_handler, _state, new ProviderStateMessage(e.Slot, e.State == ProviderState.Active));
        }

        private void Reader_KeepAliveResponse(object sender, Reader<ElementRoot, Reader>.KeepAliveEventArgs e)
        {
            Accept(_handler, _state, new KeepAliveResponseMessage(e.Slot));
        }

        private void Reader_KeepAliveRequest(object sender, Reader<ElementRoot, Reader>.KeepAliveEventArgs e)
        {
            Accept(_handler, _state, new KeepAliveRequestMessage(e.Slot));
        }

        private void Reader_DocumentTypeDefinitionReady(object sender, Reader<ElementRoot, Reader>.DocumentTypeDefinitionReadyEventArgs e)
        {
            Accept(_handler, _state, new EmBerMessage(e.Slot, e.Root));
        }

        private readonly Reader<ElementRoot, Reader> _reader = new Reader<ElementRoot, Reader>();

        private readonly ILogWriter _logger;
        /// <summary>
        /// The fields are volatile because Parse and Discard write them while the event handlers
        /// read them.
        /// </summary>
        private volatile TState _state;
        private volatile IMessageHandler<TState, Message> _handler;
    }
}
