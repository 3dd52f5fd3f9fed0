/*
 * Runs a byte stream over a serial port, opening the port from its own copy of the configuration
 * and raising connected, received and disconnected notifications. ConnectOverride opens the port,
 * stores it under the lock and starts a read loop in which each finished read is reported and then
 * starts the next read into the same buffer. Writes start an asynchronous write and count their
 * bytes when it ends. Every port access goes through Invoke, which reads the current port under
 * the lock, skips the work when there is none, and turns I/O errors into a log entry and a Close
 * that raises the disconnect event.
 */
using Lanrotor.Common.Logging;
using System;
using System.IO;
using System.IO.Ports;

namespace Lanrotor.Common.Io.Impl
{
    internal sealed class SerialStream : Stream
    {
        /// <summary>
        /// Size of the one receive buffer, so a single read returns at most 4096 bytes.
        /// </summary>
        private const int BufferCapacity = 4096;
        private readonly SerialConfiguration _configuration;
        private readonly string _toString;
        private readonly string _address;
        private SerialPort _port;
        /// <summary>
        /// Guards only reads and writes of _port; calls on the port itself run outside the lock.
        /// </summary>
        private readonly object _sync = new object();
        /// <summary>
        /// Shared by every read of the loop, so received data must be used inside NotifyReceive
        /// before the next read refills it.
        /// </summary>
        private readonly byte[] _buffer = new byte[BufferCapacity];

        public SerialStream(
            string address,
            ILogWriter logger,
            SerialConfiguration configuration) : base(logger, true)
        {
            // The stream keeps its own SerialConfiguration instance, built from the one passed in.
            _configuration = new SerialConfiguration(configuration);
            _toString = $"Stream<Serial, {address}>";
            _address = address;
        }

        public override bool IsConnected
        {
            get
            {
                lock (_sync) return _port != null && _port.IsOpen;
            }
        }

        public override string ToString() => _toString;

        /// <summary>
        /// An explicit disconnect raises the disconnected notification; disposing closes the port
        /// without it.
        /// </summary>
        protected override void DisconnectOverride() => Close(true);

        protected override void DisposeOverride(bool disposing) => Close(false);

        protected override void ConnectOverride()
        {
            // requirePort is false so the callback runs with no port; a non-null port here means a
            // port is already stored.
            Invoke(port =>
            {
                if (port != null)
                {
                    Log(Severity.Debug, "Connect aborted, the port is already open.\r\n");
                    return;
                }
                port = new SerialPort(_address)
                {
                    Parity = _configuration.Parity,
                    BaudRate = _configuration.BaudRate,
                    DataBits = _configuration.DataBits,
                    StopBits = _configuration.StopBits
                };
                // If Open throws, Invoke logs and calls Close, which finds no stored port because
                // _port is set only after Open succeeds, so no disconnect event is raised.
                port.Open();
                lock (_sync) _port = port;
                NotifyConnected(_address);
                // The first read starts only after the port is stored, because ReadAsync's Invoke
                // skips the read when no port is set.
                ReadAsync();
            }, _ => { }, false);
        }

        protected override void WriteOverride(StreamBuffer buffer)
        {
            // The length is taken now so the completion callback adds it to BytesWritten.
            var length = buffer.Length;
            Invoke(port =>
            {
                port.BaseStream.BeginWrite(buffer.Buffer, buffer.Offset, buffer.Length, result =>
                {
                    // If Close has cleared the port by the time the write ends, this Invoke
                    // returns early and the write is neither ended nor counted.
                    Invoke(_ =>
                    {
                        port.BaseStream.EndWrite(result);
                        Statistics.BytesWritten += length;
                        Statistics.WriteCount++;
                    });
                }, port);
            });
        }

        private void ReadAsync()
        {
            Invoke(port =>
            {
                // Counted before BeginRead; the error handler below takes it back when starting
                // the read throws.
                Statistics.PendingReceiveCount++;
                port.BaseStream.BeginRead(_buffer, 0, _buffer.Length, result =>
                {
                    Invoke(_ =>
                    {
                        var count = port.BaseStream.EndRead(result);
                        Statistics.PendingReceiveCount--;
                        Statistics.BytesReceived += count;
                        Statistics.ReceiveCount++;
                        // The next read is started only after NotifyReceive returns, so the shared
                        // buffer is not overwritten while it is being handled. A count of 0 is
                        // passed on and the loop goes on.
                        NotifyReceive(_buffer, 0, count, _address);
                        ReadAsync();
                    }); 
                }, port);
            }, _ =>
            {
                Statistics.PendingReceiveCount--;
            });
        }

        private void Close(bool raise)
        {
            SerialPort port = null;
            // Only the port taken here is closed, and with none stored nothing is closed and no
            // event is raised.
            lock (_sync) port = Unit.GetAndSet(ref _port, null);
            try
            {
                port?.Close();
            }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
            catch (IOException) { }
            // The disconnect event needs both a port that was open and a caller asking for it.
            if (port != null && raise) NotifyDisconnected(_address);
        }

        /// <summary>
        /// Logs the exception message, then closes with or without the disconnect event.
        /// </summary>
        private void HandleErrorAndClose(Exception ex, bool raiseDisconnectEvent)
        {
            Log(Severity.Error, "Operation failed (Message = {0}).\r\n", ex.Message);
            this.Close(raiseDisconnectEvent);
        }

        private void Invoke(Action<SerialPort> callback)
        {
            // Used for writes and reads, where a missing port means the work is silently skipped.
            Invoke(callback, _ => { });
        }

        /// <summary>
        /// Runs a callback against the current port and sorts its exceptions. The port is read once
        /// under the lock, so the callback works on that one instance even if Close clears the
        /// field meanwhile.
        /// </summary>
        private void Invoke(Action<SerialPort> callback, Action<Exception> error, bool requirePort = true)
        {
            var port = default(SerialPort);
            lock (_sync) port = _port;
            // With requirePort true and no port, the callback and the error handler are both
            // skipped.
            if (port == null && requirePort)
            {
                return;
            }
            try
            {
                callback(port);
            }
            catch (ObjectDisposedException ex)
            {
                // A disposed port reaches only the caller's handler: no log and no Close, as the
                // port is already gone.
                error(ex);
            }
            catch (ArgumentException ex)
            {
                error(ex);
                // This clause also catches ArgumentException subtypes such as
                // ArgumentNullException; each of these failures logs and closes with the
                // disconnect event.
                HandleErrorAndClose(ex, true);
            }
            catch (UnauthorizedAccessException ex)
            {
                error(ex);
                HandleErrorAndClose(ex, true);
            }
            catch (InvalidOperationException ex)
            {
                error(ex);
                HandleErrorAndClose(ex, true);
            }
            catch (IOException ex)
            {
                error(ex);
                HandleErrorAndClose(ex, true);
            }
        }
    }
}
