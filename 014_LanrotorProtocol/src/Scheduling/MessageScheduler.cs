/*
 * Keeps track of one outstanding outgoing message and its reply. Subclasses decide when to send by
 * calling DispatchCommand, which records the message as pending and writes it to the stream.
 * Decoded replies come in through the message handler interface and reach the subclass hook, after
 * which the pending message is cleared unless the hook sent another. Discard and Dispose clear the
 * pending slot before calling their hooks, and subclasses raise the Timeout and Declassified
 * events, which outside code subscribes to through IMessageScheduler.
 */
using System;
using System.Runtime.CompilerServices;
using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Io;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Extensions;

namespace Lanrotor.Protocol.Scheduling
{
    public abstract class MessageScheduler : IMessageScheduler, IMessageQueue, IDisposable,
        IMessageHandler<Unit, DecodedMessage>
    {
        private readonly IStreamWriter _stream;
        private readonly Agent _dispatcher;
        /// <summary>
        /// Null when nothing is outstanding; set only by DispatchCommand.
        /// </summary>
        private IEncodableMessage _pending;
        private bool _disposed;

        protected abstract void Enqueue(IEncodableMessage command);
        protected abstract void AcceptOverride(DecodedMessage message);
        protected abstract void DiscardOverride();
        protected abstract void DisposeOverride();

        protected MessageScheduler(Agent dispatcher, IStreamWriter stream)
        {
            Contract.ArgumentNotNull(dispatcher, nameof(dispatcher));
            Contract.ArgumentNotNull(stream, nameof(stream));
            _dispatcher = dispatcher;
            _stream = stream;
        }

        protected Agent Dispatcher => _dispatcher;
        protected event EventHandler<EventArgs> Timeout;
        protected event EventHandler<EventArgs> Declassified;
        event EventHandler<EventArgs> IMessageScheduler.Timeout { add { Timeout += value; } remove { Timeout -= value; } }
        event EventHandler<EventArgs> IMessageScheduler.Declassified { add { Declassified += value; } remove { Declassified -= value; } }

        void IMessageScheduler.Declassify()
        {
            NotifyDeclassified();
        }

        Agent IMessageScheduler.Dispatcher => _dispatcher;

        IEncodableMessage IMessageQueue.Message => _pending;

        void IMessageQueue.Enqueue(IEncodableMessage message)
        {
            Contract.ArgumentNotNull(message, nameof(message));
            Enqueue(message);
        }

        void IMessageQueue.Discard()
        {
            Discard();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void DispatchCommand(IEncodableMessage message)
        {
            // Recorded before writing, so if Dispatch throws the message remains pending.
            _pending = message;
            _pending.Dispatch(_stream);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void NotifyTimeout()
        {
            Timeout.Raise(this, EventArgs.Empty);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected void NotifyDeclassified()
        {
            Declassified.Raise(this, EventArgs.Empty);
        }

        private void Accept(DecodedMessage message)
        {
            // Snapshot taken before the hook: if AcceptOverride dispatches a follow-up, _pending
            // no longer matches and the new message is kept; otherwise the answered one is
            // cleared.
            IEncodableMessage expected = _pending;
            AcceptOverride(message);
            if (ReferenceEquals(expected, _pending))
            {
                _pending = null;
            }
        }

        private void Discard()
        {
            // Cleared first, so DiscardOverride runs with no pending message.
            _pending = null;
            DiscardOverride();
        }

        private void Dispose(bool disposing)
        {
            // Only the first call with disposing true does any work; later calls do nothing.
            if (!_disposed & disposing)
            {
                _disposed = true;
                Discard();
                DisposeOverride();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void IMessageHandler<Unit, DecodedMessage>.Accept(DecodedMessage message, Unit state)
        {
            Accept(message);
        }
    }
}
