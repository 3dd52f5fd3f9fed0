/*
 * Checks the order of callbacks the Glow Traverser makes when it walks decoded trees. A small tree
 * is encoded and decoded first. It is then walked by a subclass that logs every Visit, child
 * bracket and transaction bracket as text, together with the parent it was given. The expected
 * list fixes that parents come before their children, that top-level elements get a null parent,
 * and that stream and invocation roots give one call each.
 */
using System.Collections.Generic;
using Ember.Dtd.Glow;
using Xunit;

namespace Tests.EmberDtdGlow
{
    public class TraverserTests
    {
        [Fact]
        public void Walk_VisitsParentsFirst_ChildrenBracketed_TopLevelWithNullParent()
        {
            var tree = Root.Create(new Element[]
            {
                new Node(1, n => new Element[]
                {
                    new Parameter(n, 1, new Command(CommandType.Subscribe)),
                    new Node(n, 2, c => new Element[] { new Parameter(c, 1) }),
                }),
                new Parameter(new[] { 1, 2, 1 }),
                new Command(CommandType.GetDirectory, DirFieldMask.All),
                new Template(3) { Element = new Node(5, n => new Element[] { new Matrix(n, 1) }) },
            });
            // The walk runs on the decoded tree rather than on tree itself, so the traversal is
            // checked on what the reader produces. Chunk int.MaxValue decodes the bytes in one
            // slice.
            var decoded = (ElementCollection)SampleTrees.Decode(SampleTrees.Encode(tree), int.MaxValue);

            var walker = new Recorder();
            walker.Walk(decoded);
            // A template's element is walked on its own, as a bare element.
            walker.Walk(((Template)decoded.Elements[3]).Element);
            // Even empty stream and invocation roots produce a visit.
            walker.Walk(SampleTrees.Decode(SampleTrees.Encode(Root.Create(new StreamEntry[0])), int.MaxValue));
            walker.Walk(SampleTrees.Decode(SampleTrees.Encode(Root.Create(1, true, new Value[0])), int.MaxValue));

            // In this list only the two nodes walked at top level, 1 and 5, wrap their children in
            // a transaction. Node 1.2 and parameter 1.1 get just Begin/EndVisitChildren. The
            // template is logged by its number with no children, and its node appears only through
            // the separate walk.
            Assert.Equal(new[]
            {
                "Node 1 <- -",
                "BeginVisitChildren 1", "BeginTransaction 1",
                "Parameter 1.1 <- 1",
                "BeginVisitChildren 1.1", "Command Subscribe <- 1.1", "EndVisitChildren 1.1",
                "Node 1.2 <- 1",
                "BeginVisitChildren 1.2", "Parameter 1.2.1 <- 1.2", "EndVisitChildren 1.2",
                "EndTransaction 1", "EndVisitChildren 1",
                "Parameter 1.2.1 <- -",
                "Command GetDirectory <- -",
                "Template 3 <- -",
                "Node 5 <- -",
                "BeginVisitChildren 5", "BeginTransaction 5", "Matrix 5.1 <- 5", "EndTransaction 5", "EndVisitChildren 5",
                "StreamCollection",
                "InvocationResult",
            }, walker.Calls);
        }

        private sealed class Recorder : Ember.Dtd.Glow.Utility.Traverser
        {
            public readonly List<string> Calls = new List<string>();

            /// <summary>
            /// Null, which top-level elements get as their parent, prints as "-". A path {1, 2, 1}
            /// prints as 1.2.1.
            /// </summary>
            private static string P(ElementWithChildren e) => e == null ? "-" : string.Join(".", e.Path);

            protected override void Visit(ElementWithChildren parent, Node entity) => Calls.Add($"Node {P(entity)} <- {P(parent)}");
            protected override void Visit(ElementWithChildren parent, Parameter entity) => Calls.Add($"Parameter {P(entity)} <- {P(parent)}");
            protected override void Visit(ElementWithChildren parent, Matrix entity) => Calls.Add($"Matrix {P(entity)} <- {P(parent)}");
            protected override void Visit(ElementWithChildren parent, Function entity) => Calls.Add($"Function {P(entity)} <- {P(parent)}");
            protected override void Visit(ElementWithChildren parent, Template entity) => Calls.Add($"Template {P(entity)} <- {P(parent)}");
            protected override void Visit(ElementWithChildren parent, Command entity) => Calls.Add($"Command {entity.Type} <- {P(parent)}");
            protected override void Visit(StreamCollection entity) => Calls.Add("StreamCollection");
            protected override void Visit(InvocationResult entity) => Calls.Add("InvocationResult");
            protected override void BeginVisitChildren(ElementWithChildren parent) => Calls.Add($"BeginVisitChildren {P(parent)}");
            protected override void EndVisitChildren(ElementWithChildren parent) => Calls.Add($"EndVisitChildren {P(parent)}");
            protected override void BeginTransaction(ElementWithChildren parent) => Calls.Add($"BeginTransaction {P(parent)}");
            protected override void EndTransaction(ElementWithChildren parent) => Calls.Add($"EndTransaction {P(parent)}");
        }
    }
}
