using System.Collections.Generic;

namespace Ember.Framing.S101
{
    /// <summary>
    /// S101 frame constants and the framing itself: BOF, then slot, message type, command,
    /// version and body followed by the CRC, with every octet from 0xF8 escaped, then EOF.
    /// </summary>
    internal static class Frame
    {
        public const byte BeginOfFrame = 0xFE;
        public const byte EndOfFrame = 0xFF;
        public const byte Escape = 0xFD;
        public const byte EscapeXor = 0x20;
        public const byte Invalid = 0xF8;

        public const byte Slot = 0x00;
        public const byte MessageType = 0x0E;
        public const byte Version = 0x01;

        public const byte EmBer = 0x00;
        public const byte KeepAliveRequest = 0x01;
        public const byte KeepAliveResponse = 0x02;
        /// <summary>
        /// Not in the basic S101 command table; writer and reader of this part agree on it.
        /// </summary>
        public const byte ProviderState = 0x03;

        public const byte FirstPacket = 0x80;
        public const byte LastPacket = 0x40;
        public const byte EmptyPacket = 0x20;

        /// <summary>
        /// The CRC of a whole frame, its own CRC octets included, comes out as this residue.
        /// </summary>
        public const ushort CrcResidue = 0xF0B8;

        /// <summary>
        /// Frames the unescaped octets from slot to the end of the body into a new array.
        /// </summary>
        public static byte[] Encode(List<byte> content)
        {
            var crc = (ushort)~Crc(content, 0, content.Count);
            var output = new List<byte>(content.Count + 8) { BeginOfFrame };
            foreach(var octet in content)
            {
                Append(output, octet);
            }

            Append(output, (byte)crc);
            Append(output, (byte)(crc >> 8));
            output.Add(EndOfFrame);
            return output.ToArray();
        }

        /// <summary>
        /// CRC-16 CCITT in reflected form (polynomial 0x8408), starting from 0xFFFF.
        /// </summary>
        public static ushort Crc(IReadOnlyList<byte> input, int offset, int length)
        {
            var crc = (ushort)0xFFFF;
            for(var i = offset; i < offset + length; ++i)
            {
                crc ^= input[i];
                for(var bit = 0; bit < 8; ++bit)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
                }
            }

            return crc;
        }

        private static void Append(List<byte> output, byte octet)
        {
            if(octet >= Invalid)
            {
                output.Add(Escape);
                output.Add((byte)(octet ^ EscapeXor));
                return;
            }

            output.Add(octet);
        }
    }
}
