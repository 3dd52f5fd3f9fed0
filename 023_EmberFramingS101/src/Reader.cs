using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using Ember.Ber;
using Ember.Dtd;

namespace Ember.Framing.S101
{
    /// <summary>
    /// Unframes S101 input, which may be split anywhere across <see cref="Parse"/> calls. The
    /// events are raised synchronously from <see cref="Parse"/>. Octets outside a frame are
    /// skipped; a frame with a wrong CRC or a foreign message type is dropped with the message
    /// being assembled, parsing resumes at the next BOF, and once the whole input is parsed the
    /// first such error is raised as a <see cref="DecodingException"/>.
    /// </summary>
    /// <typeparam name="TRoot">The document root type.</typeparam>
    /// <typeparam name="TReader">The DTD reader that decodes the BER payload of the packets.</typeparam>
    public sealed class Reader<TRoot, TReader> where TReader : IReader<TRoot>, IReader, new()
    {
        private readonly TReader _reader = new TReader();
        private readonly List<byte> _frame = new List<byte>(1024);
        private bool _isInFrame;
        private bool _isEscaped;
        private bool _isInMessage;

        public event EventHandler<DocumentTypeDefinitionReadyEventArgs> DocumentTypeDefinitionReady;
        public event EventHandler<KeepAliveEventArgs> KeepAliveRequest;
        public event EventHandler<KeepAliveEventArgs> KeepAliveResponse;
        public event EventHandler<ProviderStateEventArgs> ProviderState;

        public void Parse(byte[] buffer, int offset, int length)
        {
            DecodingException error = null;
            for(var i = offset; i < offset + length; ++i)
            {
                try
                {
                    Parse(buffer[i]);
                }
                catch(DecodingException x)
                {
                    error = error ?? x;
                    Discard();
                }
            }

            if(error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Drops the frame and the message being assembled.
        /// </summary>
        public void Discard()
        {
            _frame.Clear();
            _isInFrame = false;
            _isEscaped = false;
            _isInMessage = false;
            _reader.Discard();
        }

        private void Parse(byte input)
        {
            if(input == Frame.BeginOfFrame)
            {
                // A BOF inside a frame drops the unfinished frame.
                _frame.Clear();
                _isInFrame = true;
                _isEscaped = false;
                return;
            }

            // Octets outside a frame are skipped.
            if(!_isInFrame)
                return;

            if(input == Frame.EndOfFrame)
            {
                _isInFrame = false;
                OnFrame();
            }
            else if(input == Frame.Escape)
            {
                _isEscaped = true;
            }
            else
            {
                _frame.Add(_isEscaped ? (byte)(input ^ Frame.EscapeXor) : input);
                _isEscaped = false;
            }
        }

        private void OnFrame()
        {
            if(_frame.Count < 6 || Frame.Crc(_frame, 0, _frame.Count) != Frame.CrcResidue)
                throw new DecodingException("S101 frame dropped: too short or wrong CRC.");

            if(_frame[1] != Frame.MessageType)
                throw new DecodingException($"S101 frame dropped: message type 0x{_frame[1]:X2} is not EmBER.");

            // The CRC octets are not part of the body.
            var slot = _frame[0];
            var length = _frame.Count - 2;
            switch(_frame[2])
            {
                case Frame.EmBer:
                    OnPacket(slot, length);
                    break;
                case Frame.KeepAliveRequest:
                    KeepAliveRequest?.Invoke(this, new KeepAliveEventArgs(slot));
                    break;
                case Frame.KeepAliveResponse:
                    KeepAliveResponse?.Invoke(this, new KeepAliveEventArgs(slot));
                    break;
                case Frame.ProviderState:
                    if(length > 4)
                        ProviderState?.Invoke(this, new ProviderStateEventArgs(slot, (S101.ProviderState)_frame[4]));
                    break;
            }
        }

        private void OnPacket(int slot, int length)
        {
            // Slot, message type, command, version, flags, DTD, count of application octets.
            const int header = 7;
            if(length < header || length < header + _frame[header - 1])
                throw new DecodingException("S101 packet dropped: header too short.");

            var flags = _frame[4];
            if((flags & Frame.FirstPacket) != 0)
            {
                _reader.Discard();
                _isInMessage = true;
            }

            // Packets of a message whose start was missed are skipped.
            if(!_isInMessage)
                return;

            if((flags & Frame.EmptyPacket) == 0)
            {
                var payload = header + _frame[header - 1];
                var buffer = _frame.GetRange(payload, length - payload).ToArray();
                _reader.Parse(buffer, 0, buffer.Length);
            }

            if((flags & Frame.LastPacket) == 0)
                return;

            _isInMessage = false;
            var root = _reader.Root;
            if(root != null)
            {
                DocumentTypeDefinitionReady?.Invoke(this, new DocumentTypeDefinitionReadyEventArgs(slot, root));
            }

            _reader.Discard();
        }

        public sealed class DocumentTypeDefinitionReadyEventArgs : EventArgs
        {
            public DocumentTypeDefinitionReadyEventArgs(int slot, TRoot root)
            {
                Slot = slot;
                Root = root;
            }

            public int Slot { get; }
            public TRoot Root { get; }
        }

        public sealed class KeepAliveEventArgs : EventArgs
        {
            public KeepAliveEventArgs(int slot)
            {
                Slot = slot;
            }

            public int Slot { get; }
        }

        public sealed class ProviderStateEventArgs : EventArgs
        {
            public ProviderStateEventArgs(int slot, S101.ProviderState state)
            {
                Slot = slot;
                State = state;
            }

            public int Slot { get; }
            public S101.ProviderState State { get; }
        }
    }
}
