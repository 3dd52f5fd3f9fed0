/*
 * Tests that protocol Settings survive a round trip through their SettingsContract serialized with
 * DataContractSerializer, and that unset options fall back to the defaults declared in the
 * ProtocolDescription. The shared description declares an encrypted string option, an int option
 * and a string-list option. ThroughXml writes a contract to XML, keeps the text so it can be
 * searched for plain values, and reads the contract back from the same stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Lanrotor.Common.Io;
using Lanrotor.Common.Types;
using Lanrotor.Protocol;
using Lanrotor.Protocol.Extensions;
using Lanrotor.Protocol.Serialization;
using Xunit;

namespace Tests.LanrotorProtocol
{
    public sealed class SettingsContractTests
    {
        /// <summary>
        /// Password carries OptionFlags.IsEncrypted; both tests use it to show that the stored
        /// value differs from its plain text, while Retries supplies the default 3 checked below.
        /// </summary>
        private static readonly ProtocolDescription s_description = new ProtocolDescription(ProtocolDriverType.Consumer, new Guid("0E0C8A53-5E43-4C36-9D1B-8E51D8A1B002"), 0)
        {
            Options = new[]
            {
                ProtocolOption.CreateString("Password", "default", "Secret.", OptionFlags.IsEncrypted),
                ProtocolOption.CreateInt("Retries", 3, "Count."),
                ProtocolOption.CreateStringList("Hosts", "", "Names."),
            }
        };

        private static SettingsContract ThroughXml(SettingsContract contract, out string xml)
        {
            var serializer = new DataContractSerializer(typeof(SettingsContract));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, contract);
                xml = Encoding.UTF8.GetString(stream.ToArray());
                // Rewinds the stream; otherwise ReadObject would start at the end of the data just
                // written.
                stream.Position = 0;
                return (SettingsContract)serializer.ReadObject(stream);
            }
        }

        [Fact]
        public void SettingsRoundTripThroughTheirContractWithEncryptedOptions()
        {
            var handle = Guid.NewGuid();
            using (var sourceTable = new ProtocolTable())
            using (var targetTable = new ProtocolTable())
            {
                var source = new Settings(s_description, sourceTable);
                source.SetSingleOption("Password", "secret");
                source.SetSingleOption("Retries", 7);
                source.SetVectorOption("Hosts", new[] { "a", "b" });
                source.SetAddressList(new[] { "127.0.0.1:9000", "127.0.0.2" });
                source.SetActiveAddress("127.0.0.1:9000");
                source.SetDisplayName("Device");
                source.SetStreamType(StreamType.Udp);
                // Registers a mapping from the value 12 to the handle in the source table only, so
                // finding it in the target table proves it travelled through the contract.
                sourceTable.Register(new Variant(12L), handle);

                // Selects what goes into the contract: the three declared options plus the
                // built-in address, display name, stream type and protocol table settings.
                var names = new[] { "Password", "Retries", "Hosts", "AddressList", "ActiveAddress", "DisplayName", "StreamType", "ProtocolTable" };
                string xml;
                var contract = ThroughXml(source.GetSerializationContract(names), out xml);

                // The encrypted option leaves the settings only encrypted.
                Assert.DoesNotContain("secret", xml);

                var target = new Settings(s_description, targetTable);
                string[] applied = null;
                // Captures the names the update reports as applied; one option and one built-in
                // setting are checked below.
                target.SettingsApplied += (s, e) => applied = e.Names.ToArray();
                // Fills new settings bound to a separate, empty table from the deserialized
                // contract, so every value asserted below must come from the XML.
                target.UpdateFromContract(contract, true, false);

                Assert.Equal("secret", target.GetSingleOptionDecrypted("Password").AsString());
                // GetSingleOption returns the stored encrypted form; only GetSingleOptionDecrypted
                // yields the plain text.
                Assert.NotEqual("secret", target.GetSingleOption("Password").AsString());
                Assert.Equal(7, target.GetSingleOption("Retries", 0));
                Assert.Equal(new[] { "a", "b" }, target.GetVectorOption("Hosts", ""));
                Assert.Equal(new[] { "127.0.0.1:9000", "127.0.0.2" }, target.AddressList);
                Assert.Equal("127.0.0.1:9000", target.ActiveAddress);
                Assert.Equal("Device", target.DisplayName);
                Assert.Equal(StreamType.Udp, target.StreamType);
                Assert.True(targetTable.IsMappingRegistered(new Variant(12L), handle));
                Assert.Contains("Password", applied);
                Assert.Contains("AddressList", applied);
            }
        }

        [Fact]
        public void UnsetOptionsReadTheirDeclaredDefaultAndEncryptedDefaultsDecrypt()
        {
            using (var table = new ProtocolTable())
            {
                var settings = new Settings(s_description, table);

                Assert.Equal("default", settings.GetSingleOptionDecrypted("Password").AsString());
                // Even the declared default is held encrypted, so the raw read differs from
                // "default".
                Assert.NotEqual("default", settings.GetSingleOption("Password").AsString());
                Assert.Equal(3, settings.GetSingleOption("Retries", 0));
                // A name the description does not declare reads as a Void variant.
                Assert.Equal(VariantType.Void, settings.GetSingleOption("Unknown").Type);
                Assert.True(settings.IsVectorOption("Hosts"));
                // Hosts was declared with CreateStringList, so it counts as a vector option and
                // not as a single one.
                Assert.False(settings.IsSingleOption("Hosts"));
            }
        }
    }
}
