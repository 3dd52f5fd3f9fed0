/*
 * Typed writers and contract mapping for ISettings. The Set overloads wrap each value in a Variant
 * and store enums as their ToString text. The vector writers here all replace the whole list with
 * AppendMode.Overwrite. GetSerializationContract copies a chosen subset of settings into a
 * SettingsContract and leaves unchosen fields null. UpdateFromContract writes the non-null parts
 * of such a contract back, honouring the ServerLocal and IsEncrypted flags, then optionally calls
 * Apply.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Types;
using Lanrotor.Common;
using Lanrotor.Common.Io;
using System.Linq;
using Lanrotor.Protocol.Serialization;
using Lanrotor.Common.Validation;
using System.Runtime.CompilerServices;
using Lanrotor.Common.Extensions;

namespace Lanrotor.Protocol.Extensions
{
    public static class SettingsExtension
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetSingleOption(this ISettings settings, string name, string value)
        {
            settings.SetSingleOption(name, new Variant(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetSingleOption(this ISettings settings, string name, long value)
        {
            settings.SetSingleOption(name, new Variant(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetSingleOption(this ISettings settings, string name, int value)
        {
            settings.SetSingleOption(name, new Variant(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetSingleOption(this ISettings settings, string name, float value)
        {
            settings.SetSingleOption(name, new Variant(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetSingleOption(this ISettings settings, string name, double value)
        {
            settings.SetSingleOption(name, new Variant(value));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetSingleOption(this ISettings settings, string name, bool value)
        {
            settings.SetSingleOption(name, new Variant(value));
        }

        /// <summary>
        /// Stores the enum as its ToString text, so AppendMode.Append becomes "Append", which
        /// GetSingleOption&lt;TEnum&gt; parses back by name, ignoring case.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetSingleOption<TEnum>(this ISettings settings, string name, TEnum value)
            where TEnum: struct, IConvertible
        {
            settings.SetSingleOption(name, new Variant(value.ToString()));
        }

        /// <summary>
        /// values is checked by Contract.ArgumentNotNull before anything is written. The Select
        /// projection is lazy, so Variants are created only when the settings implementation
        /// enumerates it. The remaining vector overloads repeat this shape for their element type.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetVectorOption(this ISettings settings, string name, IEnumerable<string> values)
        {
            Contract.ArgumentNotNull(values, "values");
            settings.SetVectorOption(name, values.Select(value => new Variant(value)), AppendMode.Overwrite);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetVectorOption(this ISettings settings, string name, IEnumerable<long> values)
        {
            Contract.ArgumentNotNull(values, "values");
            settings.SetVectorOption(name, values.Select(value => new Variant(value)), AppendMode.Overwrite);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetVectorOption(this ISettings settings, string name, IEnumerable<int> values)
        {
            Contract.ArgumentNotNull(values, "values");
            settings.SetVectorOption(name, values.Select(value => new Variant(value)), AppendMode.Overwrite);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetVectorOption(this ISettings settings, string name, IEnumerable<double> values)
        {
            Contract.ArgumentNotNull(values, "values");
            settings.SetVectorOption(name, values.Select(value => new Variant(value)), AppendMode.Overwrite);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetVectorOption(this ISettings settings, string name, IEnumerable<float> values)
        {
            Contract.ArgumentNotNull(values, "values");
            settings.SetVectorOption(name, values.Select(value => new Variant(value)), AppendMode.Overwrite);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetVectorOption(this ISettings settings, string name, IEnumerable<bool> values)
        {
            Contract.ArgumentNotNull(values, "values");
            settings.SetVectorOption(name, values.Select(value => new Variant(value)), AppendMode.Overwrite);
        }

        /// <summary>
        /// Elements are stored as name text, matching the single-value enum writer.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetVectorOption<TEnum>(this ISettings settings, string name, IEnumerable<TEnum> values)
            where TEnum: struct, IConvertible
        {
            Contract.ArgumentNotNull(values, "values");
            settings.SetVectorOption(name, values.Select(value => new Variant(value.ToString())), AppendMode.Overwrite);
        }

        /// <summary>
        /// Bit test against ReadOnly (0x2). For example, flags List|ReadOnly, value 0x3, give 0x3
        /// &amp; 0x2 = 0x2, so the result is true; None gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsReadOnlyOption(this ISettings settings, string name)
        {
            return (settings.GetOptionFlags(name) & OptionFlags.ReadOnly) != 0;
        }

        /// <summary>
        /// Builds a SettingsContract holding only the requested parts. Requested names go into a
        /// HashSet for the fixed top-level fields, and an unrequested field stays null. Single and
        /// vector options are found by filtering the original sequence with IsSingleOption and
        /// IsVectorOption, and their values are stored as strings.
        /// </summary>
        public static SettingsContract GetSerializationContract(this IReadOnlySettings settings, IEnumerable<string> options)
        {
            Contract.ArgumentNotNull(options, "options");

            // Membership tests use the set, but the option lists below iterate options directly,
            // so a name passed twice appears twice in SingleOptions or VectorOptions.
            var hash = new HashSet<string>(options);
            var has  = new Func<string, bool>(name => hash.Contains(name));

            // Contract fields differ from the requested keys in three places: AddressList fills
            // AddressCollection, ConfigurationOfSerialPort fills SerialConfiguration, and
            // ConfigurationOfUdp fills UdpConfiguration.
            return new SettingsContract()
            {
                ActiveAddress   = has("ActiveAddress")           ? settings.ActiveAddress : null,
                AddressCollection = has("AddressList")          ? settings.AddressList.ToArray() : null,
                BindingInterface= has("BindingInterface")        ? settings.BindingInterface : null,
                DisplayName     = has("DisplayName")             ? settings.DisplayName : null,
                ProtocolTable   = has("ProtocolTable")           ? ProtocolTableContract.Create(settings.ProtocolTable) : null,
                SerialConfiguration = has("ConfigurationOfSerialPort") ? settings.ConfigurationOfSerialPort : null,
                StreamType      = has("StreamType")              ? settings.StreamType : null,
                SingleOptions   = options.Where(option => settings.IsSingleOption(option))
                    .Select(option => new SingleOption() { Name = option, ValueAsString = settings.GetSingleOption(option).AsString() })
                    .ToArray(),
                VectorOptions   = options.Where(option => settings.IsVectorOption(option))
                    .Select(option => new VectorOption() { Name = option, ValuesAsStrings = settings.GetVectorOption(option).Select(value => value.AsString()).ToArray() })
                    .ToArray(),
                UdpConfiguration = has("ConfigurationOfUdp") ? settings.ConfigurationOfUdp : null,
            };  
        }

        /// <summary>
        /// Writes each non-null contract field back into settings; a null contract changes nothing
        /// and skips Apply. isUserAction decides whether the binding interface is taken, and
        /// whether options are cleared before being set or left alone when flagged ServerLocal.
        /// apply controls whether Apply runs once after all the writes.
        /// </summary>
        public static void UpdateFromContract(this ISettings settings, SettingsContract contract, bool apply, bool isUserAction)
        {
            if(contract != null)
            {
                if(contract.ActiveAddress != null)
                {
                    settings.SetActiveAddress(contract.ActiveAddress);
                }

                if(contract.AddressCollection != null)
                {
                    settings.SetAddressList(contract.AddressCollection, AppendMode.Overwrite);
                }

                // The binding interface is taken only from a user action; other updates never call
                // SetBindingInterface.
                if(contract.BindingInterface != null & isUserAction)
                {
                    settings.SetBindingInterface(contract.BindingInterface);
                }

                if(contract.DisplayName != null)
                {
                    settings.SetDisplayName(contract.DisplayName);
                }

                if(contract.ProtocolTable != null)
                {
                    settings.ProtocolTable.RegisterAndUnregisterFromContract(contract.ProtocolTable);
                }

                if(contract.VectorOptions != null)
                {
                    foreach(var option in contract.VectorOptions)
                    {
                        // For a user action the option is first emptied and then rewritten.
                        // Otherwise an option flagged ServerLocal (0x8) is skipped, so the
                        // contract cannot overwrite it. Example: flags 0x9 (List|ServerLocal) from
                        // a non-user update give 0x9 & 0x8 = 0x8, so the loop continues.
                        var isLocalFlag = (settings.GetOptionFlags(option.Name) & OptionFlags.ServerLocal) != 0;

                        if(isUserAction)
                        {
                            settings.SetVectorOption(option.Name, Enumerable.Empty<Variant>(), AppendMode.Overwrite);
                        }
                        else if(isLocalFlag)
                        {
                            continue;
                        }

                        // ValuesAsStrings must not be null here, because LINQ Select throws
                        // ArgumentNullException on a null source.
                        settings.SetVectorOption(option.Name, option.ValuesAsStrings.Select(value => new Variant(value)), AppendMode.Overwrite);
                    }
                }

                if(contract.SerialConfiguration != null)
                {
                    settings.SetConfigurationOfSerialPort(contract.SerialConfiguration);
                }

                if(contract.SingleOptions != null)
                {
                    foreach(var option in contract.SingleOptions)
                    {
                        // Same ServerLocal rule as the vector loop; a user action first sets the
                        // option to Variant.Void before the new value is written.
                        var isLocalFlag = (settings.GetOptionFlags(option.Name) & OptionFlags.ServerLocal) != 0;

                        if(isUserAction)
                        {
                            settings.SetSingleOption(option.Name, Variant.Void);
                        }
                        else if(isLocalFlag)
                        {
                            continue;
                        }

                        var value = option.ValueAsString;

                        // Flags are read again to check IsEncrypted (0x20), and such strings pass
                        // through DecyptSingleOption before storage. With flags 0x28 from a user
                        // action, the option is cleared, then decrypted and set.
                        if((settings.GetOptionFlags(option.Name) & OptionFlags.IsEncrypted) != 0)
                        {
                            value = value.DecyptSingleOption();
                        }

                        settings.SetSingleOption(option.Name, new Variant(value));
                    }
                }

                // StreamType is nullable in the contract. GetSerializationContract leaves it null
                // when it was not requested, and in that case the current stream type is kept.
                if(contract.StreamType.HasValue)
                {
                    settings.SetStreamType(contract.StreamType.Value);
                }

                if(contract.UdpConfiguration != null)
                {
                    settings.SetConfigurationOfUdp(contract.UdpConfiguration);
                }

                // Apply comes last, so it sees every change made above.
                if(apply)
                {
                    settings.Apply();
                }
            }
        }
    }
}
