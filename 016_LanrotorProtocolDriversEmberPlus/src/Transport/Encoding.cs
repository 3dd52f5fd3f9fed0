/*
 * Encodes Glow element roots, keep-alive requests and responses, and provider state into framed
 * bytes through a caller-supplied write callback. Each call builds a fresh writer, so no encoder
 * state is carried between messages. The writer's callback has four parameters, and each method
 * drops the last one so the caller only sees buffer, offset and length.
 */
using System;
using Ember.Ber;
using Ember.Dtd;
using Ember.Dtd.Glow;
using Ember.Framing.S101;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Transport
{
    public static class Encoding
    {
        public static void Encode(ElementRoot root, Action<byte[], int, int> write)
        {
            // The writer may call write more than once for one root, once per buffer it produces,
            // and the fourth callback argument is dropped.
            NewWriter().Encode(root, (buffer, offset, length, _) => write(buffer, offset, length));
        }

        public static void EncodeKeepAliveRequest(Action<byte[], int, int> write)
        {
            NewWriter().EncodeKeepAliveRequest((buffer, offset, length, _) => write(buffer, offset, length));
        }

        public static void EncodeKeepAliveResponse(Action<byte[], int, int> write)
        {
            NewWriter().EncodeKeepAliveResponse((buffer, offset, length, _) => write(buffer, offset, length));
        }

        public static void EncodeProviderState(ProviderState state, Action<byte[], int, int> write)
        {
            NewWriter().EncodeProviderState(state, (buffer, offset, length, _) => write(buffer, offset, length));
        }

        private static Writer<ElementRoot, Writer<Encoder>> NewWriter()
        {
            // Glow DTD type with the default Glow version; every outgoing message is framed
            // with these.
            return new Writer<ElementRoot, Writer<Encoder>>(Ember.Dtd.Type.Glow, Ember.Dtd.Glow.Version.Default, encoder => new Writer<Encoder>(encoder));
        }
    }
}
