/*
 * Builds Glow trees for the tests and moves them through the BER writer and the Glow reader.
 * Elements nests parameters of seven types, a node, two matrices and a function under node 1 by
 * handing each child its parent through a constructor lambda. It then adds qualified elements that
 * reach those children again by full path, two templates and a top-level command. AllRoots adds an
 * invocation result and a stream collection, and the tests push each root through Encode and then
 * Decode.
 */
using System.Collections.Generic;
using System.Linq;
using Ember.Ber;
using Ember.Dtd.Glow;

namespace Tests.EmberDtdGlow
{
    /// <summary>
    /// Glow roots holding every element kind, and the encode/decode steps the tests share.
    /// </summary>
    internal static class SampleTrees
    {
        public static ElementCollection Elements()
        {
            // Each child gets the node under construction as its parent through the lambda
            // argument, which places it at path 1.x. The nested node 8 does the same with c,
            // giving 1.8.1.
            var node = new Node(1, n => new Element[]
            {
                new Parameter(n, 1, new Command(CommandType.Subscribe))
                {
                    // Value -20 lies between Minimum -128 and Maximum 15. So many optional fields
                    // are set here so that the round-trip test's re-encode sees it if any one of
                    // them is dropped.
                    Identifier = "gain", Description = "Gain", Type = ParameterType.Integer, Value = new Value(-20L),
                    Minimum = new Value(-128L), Maximum = new Value(15L), Access = Access.ReadWrite, Format = "%d dB",
                    Factor = 10, IsOnline = true, Default = new Value(0L), Formula = new Formula("$*2", "$/2"),
                    SchemaIdentifiers = "example.gain", TemplateReference = new[] { 2, 1 },
                },
                new Parameter(n, 2) { Type = ParameterType.Real, Value = new Value(-1.5), Minimum = new Value(-96.0), Maximum = new Value(0.25), Access = Access.Read },
                new Parameter(n, 3) { Type = ParameterType.String, Value = new Value("läuft"), Access = Access.Write },
                new Parameter(n, 4) { Type = ParameterType.Boolean, Value = new Value(false), Default = new Value(true) },
                new Parameter(n, 5) { Identifier = "fire", Type = ParameterType.Trigger, Access = Access.None },
                new Parameter(n, 6)
                {
                    Type = ParameterType.Enum, Value = new Value(2L),
                    Enumeration = new[] { new StringIntegerPair("off", 0), new StringIntegerPair("on", 2) },
                },
                new Parameter(n, 7)
                {
                    Type = ParameterType.Octets, Value = new Value(new Octets(new byte[] { 0, 0x7F, 0xFF })), StreamIdentifier = 3,
                    StreamDescriptor = new StreamDescription(StreamFormat.IeeeFloat32LittleEndian, 4),
                },
                new Node(n, 8, c => new Element[] { new Node(c, 1, new Command(CommandType.GetDirectory, DirFieldMask.Identifier)) })
                {
                    Identifier = "sub", Description = "Sub", IsRoot = false, IsOnline = false, SchemaIdentifiers = "s", TemplateReference = new[] { 9 },
                },
                new Matrix(n, 9)
                {
                    Identifier = "router", Description = "Router", Type = MatrixType.NToN, AddressingMode = MatrixAddressingMode.NonLinear,
                    TargetCount = 2, SourceCount = 3, MaximumTotalConnects = 6, MaximumConnectsPerTarget = 3,
                    ParametersLocation = new ParametersLocation(new[] { 1, 9, 100 }), SchemaIdentifiers = "m", TemplateReference = new[] { 3 },
                    Labels = new[] { new Label { BasePath = new[] { 1, 9, 200 }, Description = "Primary" } },
                    Targets = new[] { new Target(0), new Target(5) },
                    Sources = new[] { new Source(0), new Source(1), new Source(7) },
                    Connections = new[]
                    {
                        new Connection { Target = 0, Sources = new[] { 1, 7 }, Operation = ConnectionOperation.Connect, Disposition = ConnectionDisposition.Modified },
                        new Connection { Target = 5, Sources = new int[0], Operation = ConnectionOperation.Disconnect, Disposition = ConnectionDisposition.Locked },
                    },
                },
                new Matrix(n, 10) { Type = MatrixType.OneToN, ParametersLocation = new ParametersLocation(12), Connections = new[] { new Connection { Target = 1 } } },
                new Function(n, 11)
                {
                    Identifier = "add", Description = "Add",
                    Arguments = new[] { new TupleItemDescription { Type = ParameterType.Integer, Name = "a" }, new TupleItemDescription { Type = ParameterType.Real, Name = "b" } },
                    Result = new[] { new TupleItemDescription { Type = ParameterType.Real, Name = "sum" } },
                },
            })
            { Identifier = "root", Description = "Root", IsRoot = true, IsOnline = true };

            // The command gets invoke as its first argument, as children do elsewhere here, and
            // its return value is discarded, so it reaches the tree only through that argument.
            // The invocation carries five values of different kinds.
            var invoke = new Function(new[] { 1, 11 });
            new Command(invoke, new Invocation(17, new[] { new Value(1L), new Value(2.5), new Value("x"), new Value(true), new Value(new Octets(new byte[] { 9 })) }));

            // The qualified elements below address paths already built inside node 1 (1.8.1, 1.2,
            // 1.9 and 1.11), so the root mixes a nested subtree with flat entries that point into
            // it.
            return Root.Create(new Element[]
            {
                node,
                new Node(new[] { 1, 8, 1 }, new Command(CommandType.GetDirectory, DirFieldMask.All)),
                new Parameter(new[] { 1, 2 }) { Value = new Value(-3.0) },
                new Matrix(new[] { 1, 9 }, new Command(CommandType.Unsubscribe))
                {
                    Targets = new[] { new Target(5) }, Sources = new[] { new Source(1) },
                    Connections = new[] { new Connection { Target = 5, Sources = new[] { 1 }, Operation = ConnectionOperation.Absolute, Disposition = ConnectionDisposition.Tally } },
                },
                invoke,
                new Template(2) { Description = "gain template", Element = new Parameter(1) { Type = ParameterType.Integer, Minimum = new Value(0L), Maximum = new Value(9L) } },
                new Template(new[] { 3, 4 }) { Description = "function template", Element = new Function(1) { Identifier = "f", Result = new[] { new TupleItemDescription { Type = ParameterType.Octets } } } },
                new Command(CommandType.GetDirectory, DirFieldMask.Sparse),
            });
        }

        /// <summary>
        /// Yields three roots of different kinds: an element collection, an invocation result and a
        /// stream collection.
        /// </summary>
        public static IEnumerable<ElementRoot> AllRoots()
        {
            yield return Elements();
            yield return Root.Create(17, false, new[] { new Value(-7L), new Value(0.5), new Value("done"), new Value(true), new Value(new Octets(new byte[] { 1, 2 })) });
            yield return Root.Create(new[] { new StreamEntry(3, new Value(new Octets(new byte[] { 0x3F, 0x80, 0, 0 }))), new StreamEntry(4, new Value(-60L)), new StreamEntry(5, new Value(0.125)) });
        }

        /// <summary>
        /// Returns the bytes the writer produced into its memory encoder.
        /// </summary>
        public static byte[] Encode(ElementRoot root)
        {
            var writer = new Writer<MemoryEncoder>(new MemoryEncoder());
            writer.Encode(root);
            return writer.Encoder.Memory.ToArray();
        }

        /// <summary>
        /// Feeds <paramref name="bytes"/> to a reader in chunks of <paramref name="chunk"/> bytes and returns the root it decodes.
        /// </summary>
        public static ElementRoot Decode(byte[] bytes, int chunk)
        {
            var reader = new Reader();
            // With 10 bytes and chunk 3, the reader gets slices at 0, 3, 6 and 9 with lengths 3,
            // 3, 3 and 1. With chunk int.MaxValue, it gets one slice and the next offset ends the
            // loop. Chunk must be positive or the offset never advances, and empty input means no
            // Parse call at all.
            for (var offset = 0; offset < bytes.Length; offset += chunk)
                reader.Parse(bytes, offset, System.Math.Min(chunk, bytes.Length - offset));
            return reader.Root;
        }
    }
}
