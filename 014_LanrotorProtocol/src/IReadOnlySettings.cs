/*
 * Read-only view of settings made of fixed fields (addresses, stream type, serial and UDP
 * configuration, display name) plus named options. Each named option is either a single Variant
 * value or a Variant vector. The extension readers build typed access on GetSingleOption and
 * GetVectorOption.
 */
using System;
using System.Collections.Generic;

using Lanrotor.Common.Io;
using Lanrotor.Common.Types;

namespace Lanrotor.Protocol
{
    public interface IReadOnlySettings
    {
        ProtocolTable ProtocolTable {get;}

        IEnumerable<string> Options {get;}

        IEnumerable<string> AddressList {get;}

        StreamType StreamType {get;}

        SerialConfiguration ConfigurationOfSerialPort {get;}

        UdpConfiguration ConfigurationOfUdp {get;}

        string ActiveAddress {get;}

        string BindingInterface {get;}

        string DisplayName {get;}

        event EventHandler<SettingsAppliedEventArgs> SettingsApplied;

        bool IsVectorOption(string name);

        bool IsSingleOption(string name);

        IEnumerable<Variant> GetVectorOption(string name);

        Variant GetSingleOption(string name);

        Variant GetSingleOptionDecrypted(string name);
    }
}
