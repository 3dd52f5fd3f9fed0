/*
 * Abstract base for a stream that forwards each write to a changing set of StreamProxyNode
 * instances, kept in a concurrent dictionary used as a set. Nodes join through RegisterNode and
 * leave through UnregisterNode, and an event fires only when the set actually changes. Derived
 * classes connect and close the underlying transport through ConnectOverride and CloseOverride.
 * Each proxy registers with StreamManager on construction. Disposal closes the transport, disposes
 * every node, then unregisters.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Io
{
    public abstract class StreamProxy : IStream, IStreamWriter, IDisposable, IEnumerable<StreamProxyNode>
    {
        /// <summary>
        /// A fixed ten-second period reported as IStream.ReconnectPeriod; unlike Stream there is no
        /// back-off.
        /// </summary>
        private static readonly TimeSpan s_period = TimeSpan.FromSeconds(10.0);
        /// <summary>
        /// The Unit values are ignored; only the keys matter. The arguments are a concurrency level
        /// of 16 and an initial capacity of 8.
        /// </summary>
        private readonly ConcurrentDictionary<StreamProxyNode, Unit> _nodes = new ConcurrentDictionary<StreamProxyNode, Unit>(16, 8);
        private readonly ILogWriter _logger;
        /// <summary>
        /// Starts five seconds before construction time.
        /// </summary>
        private DateTime _timeOfConnectCall = DateTime.UtcNow - TimeSpan.FromSeconds(5.0);
        private bool _disposed;

        /// <summary>
        /// Unlike Stream, registration with StreamManager is unconditional.
        /// </summary>
        protected internal StreamProxy(ILogWriter logger)
        {
            Contract.ArgumentNotNull(logger, nameof(logger));
            _logger = logger;

            StreamManager.RegisterStream(this);
        }

        public int Count => _nodes.Count;

        public event EventHandler<StreamProxyNodeRegisteredEventArgs> ProxyNodeRegistered;

        public event EventHandler<StreamProxyNodeUnregisteredEventArgs> ProxyNodeUnregistered;

        public event EventHandler<StreamProxyConnectedEventArgs> Connected;

        public event EventHandler<StreamProxyDisconnectedEventArgs> Disconnected;

        /// <summary>
        /// Keys returns a snapshot, so nodes added or removed during the loop do not disturb it.
        /// Each node is written through WriteNoThrow.
        /// </summary>
        public virtual void Write(StreamBuffer buffer)
        {
            Contract.NotDisposed(_disposed, this);
            foreach (StreamProxyNode node in _nodes.Keys)
            {
                node.WriteNoThrow(buffer);
            }
        }

        protected bool IsDisposed => _disposed;

        protected virtual bool IsPending => false;

        protected ILogWriter Logger => _logger;

        protected event EventHandler<OperationStateChangedEventArgs> OperationStateChanged;

        /// <summary>
        /// Stamps the time, raises Connected, then raises OperationStateChanged with Valid,
        /// matching what the OperationState property reports while connected.
        /// </summary>
        protected void NotifyConnected()
        {
            _timeOfConnectCall = DateTime.UtcNow;
            Connected.Raise(this, new StreamProxyConnectedEventArgs(this));
            OperationStateChanged.Raise(this, OperationStateChangedEventArgs.Create(OperationState.Valid, this));
        }

        protected void NotifyDisconnected()
        {
            _timeOfConnectCall = DateTime.UtcNow;
            Disconnected.Raise(this, new StreamProxyDisconnectedEventArgs(this));
            OperationStateChanged.Raise(this, OperationStateChangedEventArgs.Create(OperationState.Disconnected, this));
        }

        /// <summary>
        /// The transport is closed first, then all nodes are disposed.
        /// </summary>
        protected void Close()
        {
            CloseOverride();
            CloseAndDisposeNodes();
        }

        /// <summary>
        /// The set is copied and cleared before the nodes are disposed. If disposing a node leads
        /// back to UnregisterNode, TryRemove finds nothing and no ProxyNodeUnregistered event fires
        /// for these nodes.
        /// </summary>
        protected void CloseAndDisposeNodes()
        {
            StreamProxyNode[] nodes = _nodes.Keys.ToArray();
            _nodes.Clear();
            foreach (StreamProxyNode node in nodes)
            {
                node.Dispose();
            }
        }

        protected abstract void ConnectOverride();
        protected abstract void CloseOverride();
        public abstract bool IsConnected { get; }
        protected abstract void DisposeOverride();

        protected void Log(Severity severity, string message)
        {
            if (_logger.IsEnabled(severity))
            {
                _logger.Write(severity, ToString() + " " + message);
            }
        }

        protected void Log<A0>(Severity severity, string format, A0 arg0)
        {
            if (_logger.IsEnabled(severity))
            {
                _logger.Write(severity, ToString() + " " + String.Format(format, arg0));
            }
        }

        protected void Log<A0, A1>(Severity severity, string format, A0 arg0, A1 arg1)
        {
            if (_logger.IsEnabled(severity))
            {
                _logger.Write(severity, ToString() + " " + String.Format(format, arg0, arg1));
            }
        }

        protected void Log<A0, A1, A2>(Severity severity, string format, A0 arg0, A1 arg1, A2 arg2)
        {
            if (_logger.IsEnabled(severity))
            {
                _logger.Write(severity, ToString() + " " + String.Format(format, arg0, arg1, arg2));
            }
        }

        protected void Log<A0, A1, A2, A3>(Severity severity, string format, A0 arg0, A1 arg1, A2 arg2, A3 arg3)
        {
            if (_logger.IsEnabled(severity))
            {
                _logger.Write(severity, ToString() + " " + String.Format(format, arg0, arg1, arg2, arg3));
            }
        }

        protected void Log<A0, A1, A2, A3, A4>(Severity severity, string format, A0 arg0, A1 arg1, A2 arg2, A3 arg3, A4 arg4)
        {
            if (_logger.IsEnabled(severity))
            {
                _logger.Write(severity, ToString() + " " + String.Format(format, arg0, arg1, arg2, arg3, arg4));
            }
        }

        internal void RegisterNode(StreamProxyNode node, byte[] data)
        {
            // Null nodes and nodes already present are ignored, so the event fires once per node;
            // data is used only in the event arguments.
            if (node != null && _nodes.TryAdd(node, Unit.Ignore))
            {
                ProxyNodeRegistered.Raise(this, new StreamProxyNodeRegisteredEventArgs(this, node, data));
            }
        }

        internal void UnregisterNode(StreamProxyNode node)
        {
            // The event fires only if the node was present, so repeated or unknown removals are
            // silent.
            if (_nodes.TryRemove(node))
            {
                ProxyNodeUnregistered.Raise(this, new StreamProxyNodeUnregisteredEventArgs(this, node));
            }
        }

        private void Dispose(bool disposing)
        {
            // Close runs before the disposed check, so each Dispose call closes the transport and
            // empties the node set again; the steps below run only once.
            Close();
            if (!_disposed)
            {
                _timeOfConnectCall = DateTime.UtcNow;
                _disposed = true;
                // Unregistration precedes DisposeOverride, so the manager no longer holds the
                // proxy while the hook runs.
                StreamManager.UnregisterStream(this);
                DisposeOverride();
            }
        }

        #region IStreamWriter Members

        void IStreamWriter.Write(StreamBuffer buffer)
        {
            Write(buffer);
        }

        #endregion

        #region IOperationStateProvider Members

        OperationState IOperationStateProvider.OperationState => !IsConnected ? OperationState.Disconnected : OperationState.Valid;

        event EventHandler<OperationStateChangedEventArgs> IOperationStateProvider.OperationStateChanged
        {
            add { OperationStateChanged += value; }
            remove { OperationStateChanged -= value; }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IEnumerable<StreamProxyNode> Members

        IEnumerator<StreamProxyNode> IEnumerable<StreamProxyNode>.GetEnumerator()
        {
            // Enumerates the Keys snapshot taken at this call.
            return _nodes.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _nodes.Keys.GetEnumerator();
        }

        #endregion

        #region IStream Members

        DateTime IStream.TimeOfLastConnect => _timeOfConnectCall;

        TimeSpan IStream.ReconnectPeriod => s_period;

        bool IStream.IsConnected => IsConnected;

        bool IStream.IsPending => IsPending;

        void IStream.Connect()
        {
            // Ignored silently when disposed; the time is stamped before ConnectOverride, so it
            // marks the attempt, not its success.
            if (!_disposed)
            {
                _timeOfConnectCall = DateTime.UtcNow;
                ConnectOverride();
            }
        }

        #endregion
    }
}
