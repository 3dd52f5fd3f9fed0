/*
 * Holds a host name and port as a serializable data contract describing a network endpoint.
 */
using System.Net.Sockets;
using System.Runtime.Serialization;

namespace EmberPlusView.Settings
{
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/GlowView")]
    public sealed class EndpointSettings
    {
        [DataMember]
        public string HostName { get; set; }
        [DataMember]
        public int Port { get; set; }
    }
}
