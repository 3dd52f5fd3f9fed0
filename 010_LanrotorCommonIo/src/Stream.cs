/*
 * Abstract base for a connectable byte stream whose transport work is done by derived classes
 * through the Override hooks. The base guards calls against disposal, discards writes once too
 * many are pending, zeroes statistics on each connect, and raises connection, receive and disposal
 * events. It also keeps a reconnect back-off that grows by one second per disconnect up to ten
 * seconds and returns to the configured period on each successful connect. Registration with
 * StreamManager is optional in the constructor, but Dispose(true) always unregisters.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Io
{
    public abstract class Stream : IStream, IStreamWriter, IDisposable
    {
        /// <summary>
        /// Every Log overload writes through this writer, prefixing the message with ToString().
        /// </summary>
        private readonly ILogWriter _logger;
        /// <summary>
        /// Shared counters, exposed to the assembly through Statistics and zeroed on each
        /// IStream.Connect; GetStatistics copies them out.
        /// </summary>
        private readonly Statistics _statistics = new Statistics();
        /// <summary>
        /// The configured base period, at least one second, that NotifyConnected restores.
        /// </summary>
        private TimeSpan _defaultReconnectPeriod = TimeSpan.FromSeconds(1.0);
        /// <summary>
        /// The current back-off value that IStream.ReconnectPeriod reports; disconnects grow it.
        /// </summary>
        private TimeSpan _reconnectPeriod = TimeSpan.FromSeconds(1.0);
        /// <summary>
        /// Stamped on a connect attempt and on each connected or disconnected notification.
        /// </summary>
        private DateTime _timeOfLastConnect = DateTime.UtcNow;
        private bool _disposed;

        /// <summary>
        /// With register false the stream is not added to StreamManager, yet Dispose(true) still
        /// calls UnregisterStream.
        /// </summary>
        protected internal Stream(ILogWriter logger, bool register)
        {
            Contract.ArgumentNotNull(logger, nameof(logger));
            _logger = logger;

            if (register)
            {
                StreamManager.RegisterStream(this);
            }
        }

        /// <summary>
        /// Dispose(false) runs DisposeOverride only, skipping unregistration and the Disposing
        /// event.
        /// </summary>
        ~Stream()
        {
            Dispose(false);
        }

        public abstract bool IsConnected { get; }

        protected abstract void DisconnectOverride();

        protected abstract void DisposeOverride(bool disposing);

        protected abstract void ConnectOverride();

        protected abstract void WriteOverride(StreamBuffer buffer);

        /// <summary>
        /// Writes are dropped only when the pending count strictly exceeds this value, so with the
        /// default of 32767 the write seen at 32768 pending is discarded.
        /// </summary>
        public int MaxPendingWriteOperationCount { get; set; } = Int16.MaxValue;

        public TimeSpan ReconnectPeriod
        {
            get { return _reconnectPeriod; }
            // Values under one second are clamped: 0.5 s becomes 1 s, while 5 s stays 5 s. The
            // current back-off is reset to the result at once.
            set
            {
                if (value.TotalSeconds < 1.0)
                {
                    _defaultReconnectPeriod = TimeSpan.FromSeconds(1.0);
                }
                else
                {
                    _defaultReconnectPeriod = value;
                }
                _reconnectPeriod = _defaultReconnectPeriod;
            }
        }

        public event EventHandler<StreamDisconnectedEventArgs> Disconnected;

        public event EventHandler<StreamConnectedEventArgs> Connected;

        public event EventHandler<StreamDisposingEventArgs> Disposing;

        public event EventHandler<StreamReceiveEventArgs> Receive;

        public event EventHandler<OperationStateChangedEventArgs> OperationStateChanged;

        /// <summary>
        /// Returns a new snapshot object, so later activity does not change it.
        /// </summary>
        public StreamStatistics GetStatistics()
        {
            return new StreamStatistics
            {
                BytesReceived = _statistics.BytesReceived,
                BytesWritten = _statistics.BytesWritten,
                PendingReceiveCount = _statistics.PendingReceiveCount,
                PendingWriteCount = _statistics.PendingWriteCount,
                ReceiveCount = _statistics.ReceiveCount,
                WriteCount = _statistics.WriteCount
            };
        }

        /// <summary>
        /// Fills the caller's instance with the same six counters instead of creating a new one.
        /// </summary>
        public void GetStatistics(ref StreamStatistics location)
        {
            Contract.ArgumentNotNull(location, nameof(location));
            location.BytesReceived = _statistics.BytesReceived;
            location.BytesWritten = _statistics.BytesWritten;
            location.PendingReceiveCount = _statistics.PendingReceiveCount;
            location.PendingWriteCount = _statistics.PendingWriteCount;
            location.ReceiveCount = _statistics.ReceiveCount;
            location.WriteCount = _statistics.WriteCount;
        }

        public void Disconnect()
        {
            // Disposal is checked here, but DisconnectOverride is what does the work.
            Contract.NotDisposed(_disposed, this);
            DisconnectNoThrow();
        }

        public void Write(StreamBuffer buffer)
        {
            // Unlike WriteNoThrow, this path reports use after disposal through
            // Contract.NotDisposed.
            Contract.NotDisposed(_disposed, this);
            WriteNoThrow(buffer);
        }

        /// <summary>
        /// Derived classes may override this; IStream.IsPending reports it.
        /// </summary>
        internal virtual bool IsPending => false;

        internal Statistics Statistics => _statistics;

        /// <summary>
        /// Returns silently when disposed or overloaded, so internal callers need no exception
        /// handling.
        /// </summary>
        internal void WriteNoThrow(StreamBuffer buffer)
        {
            if (_disposed)
            {
                return;
            }

            // Nothing in this class raises PendingWriteCount; it is read here and zeroed in
            // Connect.
            if (_statistics.PendingWriteCount > MaxPendingWriteOperationCount)
            {
                Log(Severity.Error, "The Write operation has been discarded since there are too many pending write operations (Pending = {0}, Allowed = {1}).\r\n", _statistics.PendingWriteCount, MaxPendingWriteOperationCount);
                return;
            }

            WriteOverride(buffer);
        }

        protected bool IsDisposed => _disposed;

        protected ILogWriter LogWriter => _logger;

        protected void NotifyReceive(byte[] buffer, int offset, int length, string source)
        {
            // The buffer, offset and length go to handlers unchanged, so handlers must keep to
            // that range.
            Receive.Raise(this, new StreamReceiveEventArgs(this, buffer, offset, length, source));
        }

        protected void NotifyConnected(string addressAsString)
        {
            // A successful connect ends the back-off: the period returns to the configured
            // default.
            _timeOfLastConnect = DateTime.UtcNow;
            _reconnectPeriod = _defaultReconnectPeriod;
            Connected.Raise(this, new StreamConnectedEventArgs(this, addressAsString));
            OperationStateChanged.Raise(this, () => OperationStateChangedEventArgs.Create(OperationState.Connected, this));
        }

        protected void NotifyDisconnected(string addressAsString)
        {
            _timeOfLastConnect = DateTime.UtcNow;
            // Back-off grows in one-second steps while under ten seconds. From 1 s it runs 2, 3 …
            // 10 and then stays at 10. A default of 15 s never grows.
            if (_reconnectPeriod.TotalSeconds < 10.0)
            {
                _reconnectPeriod = _reconnectPeriod.Add(TimeSpan.FromSeconds(1.0));
            }
            Disconnected.Raise(this, new StreamDisconnectedEventArgs(this, addressAsString));
            OperationStateChanged.Raise(this, () => OperationStateChangedEventArgs.Create(OperationState.Disconnected, this));
        }

        /// <summary>
        /// The severity is checked before any string is built, so disabled levels cost no
        /// concatenation.
        /// </summary>
        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        protected void Log(Severity severity, string message)
        {
            if (_logger.IsEnabled(severity))
            {
                _logger.Write(severity, ToString() + " " + message);
            }
        }

        /// <summary>
        /// Each generic overload formats only when the severity is enabled, passing up to five
        /// typed arguments to String.Format.
        /// </summary>
        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        protected void Log<A0>(Severity severity, string format, A0 arg0)
        {
            if (_logger.IsEnabled(severity))
            {
                _logger.Write(severity, ToString() + " " + String.Format(format, arg0));
            }
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        protected void Log<A0, A1>(Severity severity, string format, A0 arg0, A1 arg1)
        {
            if (_logger.IsEnabled(severity))
            {
                _logger.Write(severity, ToString() + " " + String.Format(format, arg0, arg1));
            }
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        protected void Log<A0, A1, A2>(Severity severity, string format, A0 arg0, A1 arg1, A2 arg2)
        {
            if (_logger.IsEnabled(severity))
            {
                _logger.Write(severity, ToString() + " " + String.Format(format, arg0, arg1, arg2));
            }
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        protected void Log<A0, A1, A2, A3>(Severity severity, string format, A0 arg0, A1 arg1, A2 arg2, A3 arg3)
        {
            if (_logger.IsEnabled(severity))
            {
                _logger.Write(severity, ToString() + " " + String.Format(format, arg0, arg1, arg2, arg3));
            }
        }

        [SuppressMessage("ReSharper", "ExplicitCallerInfoArgument")]
        protected void Log<A0, A1, A2, A3, A4>(Severity severity, string format, A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4)
        {
            if (_logger.IsEnabled(severity))
            {
                _logger.Write(severity, ToString() + " " + String.Format(format, arg0, arg1, arg2, arg3, arg4));
            }
        }

        private void DisconnectNoThrow()
        {
            // Calls the hook directly, with no disposal check of its own.
            DisconnectOverride();
        }

        private void Dispose(bool disposing)
        {
            // Repeated calls, including a finalizer after an explicit Dispose, do nothing.
            if (_disposed)
            {
                return;
            }

            // Set before DisposeOverride so that a reentrant Dispose from the hook returns early.
            _disposed = true;
            DisposeOverride(disposing);

            if (!disposing)
            {
                return;
            }

            // Unregistration happens before handlers see Disposing.
            StreamManager.UnregisterStream(this);
            Disposing.Raise(this, new StreamDisposingEventArgs(this));
        }

        #region IStream Members

        DateTime IStream.TimeOfLastConnect => _timeOfLastConnect;

        TimeSpan IStream.ReconnectPeriod => ReconnectPeriod;

        bool IStream.IsConnected => IsConnected;

        bool IStream.IsPending => IsPending;

        /// <summary>
        /// Ignored silently when disposed. All six counters are zeroed before ConnectOverride, so
        /// statistics cover only the current connection; the back-off period is left as is.
        /// </summary>
        void IStream.Connect()
        {
            if (!_disposed)
            {
                _timeOfLastConnect = DateTime.UtcNow;
                _statistics.PendingReceiveCount = 0;
                _statistics.PendingWriteCount = 0;
                _statistics.BytesReceived = 0;
                _statistics.BytesWritten = 0;
                _statistics.ReceiveCount = 0;
                _statistics.WriteCount = 0;
                ConnectOverride();
            }
        }

        /// <summary>
        /// Reports Valid rather than Connected when the stream is up.
        /// </summary>
        OperationState IOperationStateProvider.OperationState => !IsConnected ? OperationState.Disconnected : OperationState.Valid;

        /// <summary>
        /// Forwards to the public OperationStateChanged event, so subscribing through either one
        /// reaches the same handlers.
        /// </summary>
        event EventHandler<OperationStateChangedEventArgs> IOperationStateProvider.OperationStateChanged
        {
            add { OperationStateChanged += value; }
            remove { OperationStateChanged -= value; }
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppresses the finalizer so that Dispose(false) does not run later.
            GC.SuppressFinalize(this);
        }

        void IStreamWriter.Write(StreamBuffer buffer)
        {
            Write(buffer);
        }

        #endregion
    }
}
