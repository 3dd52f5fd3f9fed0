/*
 * Drives the viewer's model with no WPF window. MergedTree builds a Root on an Endpoint that is
 * allocated without running its constructor. It walks a Glow tree that was encoded and decoded
 * again, then walks a second message that changes one value, and several tests start from that
 * model. Other tests apply a template to a node, search by text, format Glow format strings the
 * way printf does, export the model as BER and XML, check that compiled XAML sits under the
 * resource names WPF looks up, and parse a command-line switch.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using Ember.Dtd.Glow;
using EmberPlusView;
using EmberPlusView.Model;
using EmberPlusView.Model.Serialization;
using EmberPlusView.Remote;
using EmberPlusView.Settings;
using EmberPlusView.ValueConverters;
using Lanrotor.Common.Types;
using Tests.EmberDtdGlow;
using Xunit;
using Glow = Ember.Dtd.Glow;
using Root = EmberPlusView.Model.Root;

namespace Tests.EmberPlusView
{
    /// <summary>
    /// The viewer's jobs as far as they touch no WPF type: merging received trees, search,
    /// value display, export, settings.
    /// </summary>
    public class ViewerTests
    {
        /// <summary>
        /// Builds device node 1 holding Gain at 1.1, a channel node at 1.2 with mute inside, and a
        /// function add at 1.3; Gain ends at -6 after starting at -20.
        /// </summary>
        private static Root MergedTree()
        {
            // The endpoint's constructor takes a WPF dispatcher; the tree only needs its settings.
            var endpoint = (Endpoint)RuntimeHelpers.GetUninitializedObject(typeof(Endpoint));
            var root = new Root(endpoint);
            var holder = new RootHolder(root);

            // Each child is created with its parent passed in, so it carries a full path such as
            // 1.1 for Gain.
            var received = Glow.Root.Create(new Element[]
            {
                new Glow.Node(1, n => new Element[]
                {
                    new Glow.Parameter(n, 1) { Identifier = "Gain", Description = "Input gain", Type = ParameterType.Integer, Value = new Value(-20L), Format = "%d dB" },
                    new Glow.Node(n, 2, c => new Element[] { new Glow.Parameter(c, 1) { Identifier = "mute", Type = ParameterType.Boolean, Value = new Value(false) } }) { Identifier = "channel" },
                    new Glow.Function(n, 3) { Identifier = "add", Arguments = new[] { new TupleItemDescription { Name = "a", Type = ParameterType.Integer } } },
                }) { Identifier = "device", Description = "The gain stage" },
            });
            // The tree goes through BER both ways before it is walked, so the model is built from
            // decoded elements and not from the objects created above.
            holder.Walk(SampleTrees.Decode(SampleTrees.Encode(received), 7));

            // A later message carries only the changed value under its full path.
            holder.Walk(Glow.Root.Create(new Element[] { new Glow.Parameter(new[] { 1, 1 }) { Value = new Value(-6L) } }));
            return root;
        }

        [Fact]
        public void ReceivedTreesMergeIntoTheModel()
        {
            // Single fails if the later message added a second node instead of merging into
            // device.
            var device = (global::EmberPlusView.Model.Node)MergedTree().Children.Single();
            var gain = (global::EmberPlusView.Model.Parameter)device.Children.Single(child => child.Number == 1);

            Assert.Equal("device", device.Identifier);
            Assert.Equal(new[] { 1, 1 }, gain.Path);
            // The value is -6, not -20: the qualified update replaced the value on the existing
            // parameter.
            Assert.Equal(new Variant(-6L), gain.Value);
            Assert.Equal("mute", device.Children.OfType<global::EmberPlusView.Model.Node>().Single().Children.Single().Identifier);
            Assert.Equal(new[] { "a" }, device.Children.OfType<global::EmberPlusView.Model.Function>().Single().Arguments.Select(argument => argument.Name));
        }

        [Fact]
        public void AMatrixAppliedFromATemplateGetsItsOwnSignals()
        {
            var root = new Root((Endpoint)RuntimeHelpers.GetUninitializedObject(typeof(Endpoint)));
            // Node 1 refers to template 5 through TemplateReference, so the model copies the
            // template's node contents, including the matrix, under device.
            new RootHolder(root).Walk(Glow.Root.Create(new Element[]
            {
                new Glow.Template(5)
                {
                    Element = new Glow.Node(1, n => new Element[]
                    {
                        new Glow.Matrix(n, 1) { Identifier = "mx", Type = MatrixType.OneToN, AddressingMode = MatrixAddressingMode.NonLinear, TargetCount = 2, SourceCount = 1, Targets = new[] { new Glow.Target(3) } },
                    }),
                },
                new Glow.Node(1) { Identifier = "device", TemplateReference = new[] { 5 } },
            }));

            var device = root.Children.OfType<global::EmberPlusView.Model.Node>().Single();
            var clone = device.Children.OfType<global::EmberPlusView.Model.Matrix>().Single();
            Assert.Equal("mx", clone.Identifier);
            // The target found by number points back at the copy and not at the matrix inside the
            // template, so the copy's signals belong to it alone.
            Assert.Same(clone, clone.GetTargetByNumber(3).Matrix);
        }

        [Fact]
        public void SearchFindsIdentifiersAndDescriptionsInOrderAndWraps()
        {
            var root = MergedTree();
            var text = "GAIN";
            // The delegate is read again on the second SearchFor, so changing text changes what is
            // found.
            var search = new SearchState(() => text);
            ElementBase found = null;

            search.SearchFor(new[] { root });
            Assert.False(search.IsModified);

            // Case is ignored and hits come in tree order, parent first. GAIN matches device
            // through its description "The gain stage" and then Gain; the third GetNext wraps back
            // to device.
            search.GetNext(element => found = element);
            Assert.Equal("device", found.Identifier); // by its description
            search.GetNext(element => found = element);
            Assert.Equal("Gain", found.Identifier);
            search.GetNext(element => found = element);
            Assert.Equal("device", found.Identifier);
            // From the first hit, GetPrevious wraps round to the last hit, Gain.
            search.GetPrevious(element => found = element);
            Assert.Equal("Gain", found.Identifier);

            text = "nothing";
            search.SearchFor(new[] { root });
            // found is cleared first, so Gain left over from the earlier search cannot pass the
            // null check.
            found = null;
            search.GetNext(element => found = element);
            Assert.Null(found);
        }

        [Fact]
        public void GlowFormatStringsFormatLikePrintf()
        {
            // Every call appends to the same builder; the | separators keep the results apart in
            // one expected string.
            var sb = new StringBuilder();
            Printf.Format(sb, "%.2f dB|", 12.345);
            Printf.Format(sb, "[%5d]|", -42L);
            Printf.Format(sb, "0x%04X|", 42);
            Printf.Format(sb, "%+.3e|", 1.5);
            Printf.Format(sb, "%g %g|", 0.0001);
            Printf.Format(sb, "%-4s%%|", "abcdef");
            Printf.Format(sb, "%.3s", "abcdef");

            // Worked results: %.2f of 12.345 gives 12.35; %5d right-aligns -42 in five columns;
            // %04X pads 42 to 002A; %+.3e gives a sign and a two-digit exponent; both %g print the
            // single argument; %-4s keeps all of a longer string; %% prints one percent sign; %.3s
            // cuts the text to abc.
            Assert.Equal("12.35 dB|[  -42]|0x002A|+1.500e+00|0.0001 0.0001|abcdef%|abc", sb.ToString());
        }

        [Fact]
        public void TheTreeExportsAsEmberAndAsXml()
        {
            var root = MergedTree();

            using (var ber = new MemoryStream())
            {
                GlowBerExporter.ToBer(root, ber);
                // The exported octets decode to a collection whose only element is device, so the
                // model's root is not written as an element of its own.
                var decoded = (ElementCollection)SampleTrees.Decode(ber.ToArray(), 5);
                var device = (Glow.Node)decoded.Elements.Single();
                Assert.Equal("device", device.Identifier);
                // The export carries the merged value -6, not the -20 first received.
                Assert.Equal(-6L, device.Children.OfType<Glow.Parameter>().Single().Value.AsInteger);
                // Function arguments come through the export with their types.
                Assert.Equal(ParameterType.Integer, device.Children.OfType<Glow.Function>().Single().Arguments.Single().Type);
            }

            var xml = new MemoryStream();
            GlowXmlExporter.ToXml(root, xml);
            // The XML is read as UTF-8 and only checked to contain the identifiers.
            var text = Encoding.UTF8.GetString(xml.ToArray());
            Assert.Contains("device", text);
            Assert.Contains("mute", text);
        }

        [Fact]
        public void ThemesAndArgumentTemplatesCompileUnderTheNamesWpfLoads()
        {
            // WPF reads default styles from themes/generic.xaml; the argument template selector
            // loads Controls/ArgumentTemplates.xaml.
            string[] Names(Assembly assembly) => new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources"))
                .Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToArray();

            // Compiled XAML is stored as .baml under lower-case paths in the resource named after
            // the assembly plus .g.resources. Without these entries WPF finds no default styles or
            // argument templates.
            var viewer = Names(typeof(VolatileApplicationSettings).Assembly);
            Assert.Contains("themes/generic.baml", viewer);
            Assert.Contains("controls/argumenttemplates.baml", viewer);
            // The common GUI library is loaded by name and must ship its own generic theme as
            // well.
            Assert.Contains("themes/generic.baml", Names(Assembly.Load("LanrotorCommonGuiWpf")));
        }

        [Fact]
        public void TheCommandLineSwitchesConsoleLoggingOff()
        {
            // With no arguments console logging is on; --NoConsole/, spelled exactly so with the
            // trailing slash, turns it off.
            Assert.True(VolatileApplicationSettings.FromCommandLine(new string[0]).IsConsoleLogEnabled);
            Assert.False(VolatileApplicationSettings.FromCommandLine(new[] { "--NoConsole/" }).IsConsoleLogEnabled);
        }
    }
}
