using System;
using Lanrotor.Common.Io;

namespace Lanrotor.Protocol
{
    /// <summary>
    /// Static facts about a driver type: its kind, identity, layers, options and default stream.
    /// </summary>
    public sealed class ProtocolDescription
    {
        public ProtocolDescription(ProtocolDriverType type, Guid id, int layerCount)
        {
            Type = type;
            Id = id;
            LayerCount = layerCount;
            Options = new ProtocolOption[0];
            SupportedDeviceNames = new string[0];
        }

        /// <summary>
        /// A provider serves several remote consumers, each on its own stream node.
        /// </summary>
        public ProtocolDriverType Type { get; private set; }

        public Guid Id { get; private set; }

        public int LayerCount { get; private set; }

        public string CompanyName { get; set; }

        public string ProtocolName { get; set; }

        public string[] SupportedDeviceNames { get; set; }

        public ProtocolOption[] Options { get; set; }

        /// <summary>
        /// Used when neither the settings nor the address name a port.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// The stream type new settings start with.
        /// </summary>
        public StreamType StreamType { get; set; }
    }
}
