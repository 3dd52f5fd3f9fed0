/*
 * Writable settings where each Set method changes one field or named option, and list setters take
 * an AppendMode that defaults to Overwrite. GetOptionFlags exposes per-option OptionFlags.
 * UpdateFromContract calls Apply after its writes when asked to.
 */
using System.Collections.Generic;

using Lanrotor.Common.Io;
using Lanrotor.Common.Types;

namespace Lanrotor.Protocol
{
    public interface ISettings: IReadOnlySettings
    {
        void SetActiveAddress(string address);

        void SetStreamType(StreamType type);

        void SetConfigurationOfSerialPort(SerialConfiguration options);

        void SetConfigurationOfUdp(UdpConfiguration options);

        void SetAddressList(IEnumerable<string> addresses, AppendMode mode=AppendMode.Overwrite);

        void SetBindingInterface(string address);

        void SetDisplayName(string displayName);

        void SetSingleOption(string name, Variant value);

        void SetVectorOption(string name, IEnumerable<Variant> values, AppendMode mode=AppendMode.Overwrite);

        void ResetVectorOption(string name);

        OptionFlags GetOptionFlags(string name);

        void Apply();
    }
}
