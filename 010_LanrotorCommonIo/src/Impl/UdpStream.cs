/*
 * Sends datagrams to one remote endpoint and receives through a UdpGateway shared with other
 * streams on the same local binding and port. The endpoints are held in a ring. Each connect takes
 * the current endpoint, advances the ring, acquires a gateway, subscribes to its events and
 * rebuilds the sender filter. Writes go straight to the gateway together with this stream's
 * Statistics, and received datagrams are delivered only when their sender passes the filter.
 * Disconnect, disposal and the gateway's Closed event all end in Close, which detaches and
 * releases the gateway once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using Lanrotor.Common.Collections;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Io.Impl
{
    internal sealed class UdpStream : Stream
    {
        #region Public
        public UdpStream(System.Net.IPEndPoint remote, ILogWriter logger, StreamCreateContext context) :
            this(remote.ToEnumerable(), logger, context)
        {
        }

        public UdpStream(IEnumerable<IPEndPoint> endpoints, ILogWriter logger, StreamCreateContext context) : base(logger, true)
        {
            var configuration = context?.ConfigurationOfUdpSocket ?? UdpConfiguration.Default;
            var useBroadcastOnWrite = (configuration.Flags & UdpConfigurationFlags.UseBroadcastOnWrite) != 0;
            
            _endpoints = new ConcurrentRingBuffer<IPEndPoint>(endpoints);

            var firstEndpoint = _endpoints.Peek;
            var endpointAddress = firstEndpoint.Address;

            if (useBroadcastOnWrite)
            {
                try
                {
                    // The all-ones address is mapped to IPAddress.Broadcast directly so that
                    // UpdateFilter's comparison with IPAddress.Broadcast matches.
                    if (configuration.BroadcastAddress == "255.255.255.255")
                    {
                        endpointAddress = IPAddress.Broadcast;
                    }
                    else
                    {
                        endpointAddress = IPAddress.Parse(configuration.BroadcastAddress);
                    }
                }
                catch (Exception e)
                {
                    Dispose();
                    throw new ArgumentException($"Unable to parse broadcast address ({configuration.BroadcastAddress})", nameof(configuration), e);
                }
            }

            // An empty filter lets datagrams from any sender through until UpdateFilter narrows
            // it.
            _filter = Enumerable.Empty<IPAddress>().ToArray();
            _configuration = configuration;
            _binding = context?.BindingInterface ?? IPAddress.Any;
            _bindingPort = _configuration.OverrideRxPort.GetValueOrDefault(firstEndpoint.Port);
            _currentEndpoint = new IPEndPoint(endpointAddress, _configuration.OverrideTxPort.GetValueOrDefault(firstEndpoint.Port));
            _currentEndpointAsString = _currentEndpoint.ToString();
        }

        public override bool IsConnected => GatewayAtomic != null;

        public override string ToString() => $"Stream<Udp, {_currentEndpoint}>";
        #endregion

        #region Protected
        protected override void DisconnectOverride()
        {
            Close();
        }

        protected override void DisposeOverride(bool disposing)
        {
            Close();
        }

        protected override void ConnectOverride()
        {
            Contract.IsTrue<InvalidOperationException>(!IsConnected, () => new InvalidOperationException("Connect must not be called while the Stream is already connected."));

            var gateway = (UdpGateway)null;
            var endpoint = _endpoints.Peek;

            // Each connect takes the next endpoint from the ring, so reconnecting rotates through
            // the endpoints; the broadcast address chosen in the constructor is kept here.
            var address = (_configuration.Flags & UdpConfigurationFlags.UseBroadcastOnWrite) != 0 ? _currentEndpoint.Address : endpoint.Address;
            _currentEndpoint = new IPEndPoint(address, _configuration.OverrideTxPort.GetValueOrDefault(endpoint.Port));
            _currentEndpointAsString = _currentEndpoint.ToString();
            _endpoints.Move();

            // A gateway obtained here carries one reference owned by this stream, which Close
            // gives back. If none can be obtained the stream stays unconnected, though the ring
            // has already moved on.
            if (UdpGateway.TryGet(_binding, _bindingPort, LogWriter, out gateway))
            {
                GatewayAtomic = gateway;
                Attach(gateway);
                UpdateFilter();
                NotifyConnected(_currentEndpointAsString);
            }
            else
            {
                Log(Severity.Error, "Connect failed, unable to obtain a UdpGateway.\r\n");
            }
        }

        protected override void WriteOverride(StreamBuffer buffer)
        {
            // The gateway is read once so that a Close on another thread cannot null it between
            // the check and the call.
            var gatway = GatewayAtomic;
            if (gatway != null) { gatway.Write(buffer, _currentEndpoint, Statistics); }
            else { Log(Severity.Error, "Write failed, no UdpGateway is set.\r\n"); }
        }
        #endregion

        #region Private
        private void UpdateFilter()
        {
            var localAddresses = Enumerable.Empty<IPAddress>();

            try
            {
                localAddresses = Adapter.GetLocalIpAddresses();
            }
            catch (NetworkInformationException e)
            {
                Log(Severity.Warning, "Unable to obtain local IP addresses (Message = {0}).\r\n", e.Message);
            }

            if (localAddresses.Contains(_currentEndpoint.Address))
            {
                _filter = localAddresses.ToArray();
            }
            else if (IPAddress.Broadcast.Equals(_currentEndpoint.Address))
            {
                _filter = Enumerable.Empty<IPAddress>().ToArray();
            }
            else if (_filter != null)
            {
                if (!_filter.Contains(_currentEndpoint.Address))
                {
                    _filter = _filter.Concat(new[] { _currentEndpoint.Address }).ToArray();
                }
            }
            else
            {
                _filter = new[] { _currentEndpoint.Address };
            }
        }

        private UdpGateway GatewayAtomic
        {
            get => Interlocked.CompareExchange(ref _gateway, null, null);
            set => Interlocked.Exchange(ref _gateway, value);
        }

        private void Close()
        {
            // Exchange lets only the first of racing callers (disconnect, dispose, the Closed
            // event) release the gateway and report the disconnect; the others get null.
            var gateway = Interlocked.Exchange(ref _gateway, null);

            if (gateway != null)
            {
                Release(gateway);
                NotifyDisconnected(_currentEndpointAsString);
            }
        }

        /// <summary>
        /// Unsubscribing comes before releasing. If this was the last reference and the gateway
        /// closes, its Closed event then does not call back into this stream.
        /// </summary>
        private void Release(UdpGateway gateway)
        {
            gateway.Receive -= Gateway_Receive;
            gateway.Closed -= Gateway_Closed;
            gateway.Release();
        }

        private void Attach(UdpGateway gateway)
        {
            gateway.Receive += Gateway_Receive;
            gateway.Closed += Gateway_Closed;
        }

        private void Gateway_Closed(object sender, UdpGateway.ClosedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Every stream on a shared gateway sees every datagram. Each stream keeps only those whose
        /// sender address is in its own filter, or all of them when the filter is empty, and counts
        /// only what it passes on.
        /// </summary>
        private void Gateway_Receive(object sender, UdpGateway.ReceiveEventArgs e)
        {
            var isLocal = e.Target != e.Source;
            var isMatch = !_filter.Any() || _filter.Contains(e.Source.Address);

            if (isLocal && isMatch)
            {
                Statistics.BytesReceived += e.Length;
                Statistics.ReceiveCount++;
                NotifyReceive(e.Buffer, e.Offset, e.Length, _currentEndpointAsString);
            }
        }
        #endregion


        #region Private
        private readonly UdpConfiguration _configuration;
        private readonly IPAddress _binding;
        private readonly int _bindingPort;
        /// <summary>
        /// UpdateFilter replaces this as a whole array rather than changing it in place, and
        /// Gateway_Receive reads it for each datagram.
        /// </summary>
        private IPAddress[] _filter;
        private UdpGateway _gateway;
        private ConcurrentRingBuffer<IPEndPoint> _endpoints;
        private IPEndPoint _currentEndpoint;
        private string _currentEndpointAsString;
        #endregion
    }
}
