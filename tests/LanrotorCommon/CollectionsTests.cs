/*
 * Exercises the common collections. OrderedTree maps key paths to values and reports how far a
 * partial match got. BiDictionary keeps its reverse map in step through each way of adding,
 * setting and removing. ConcurrentRingBuffer cycles a cursor, and the concurrent hash sets add
 * each item once. WeakRefList drops entries whose objects were collected. InOutTree indexes nodes
 * by a key computed from their values and removes or moves whole subtrees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Lanrotor.Common.Collections;
using Xunit;

namespace Tests.LanrotorCommon
{
    public class CollectionsTests
    {
        [Fact]
        public void OrderedTree_FindsPathsAndTheDeepestValuedPrefix()
        {
            var tree = new OrderedTree<int, string>();
            tree.Insert(new[] { 1, 2 }, "matrix");
            tree.Insert(new[] { 1, 2, 3, 4 }, "label");

            Assert.True(tree.Get(new[] { 1, 2, 3, 4 }, out var index, out var value));
            Assert.Equal("label", value);

            // A miss reports where the walk stopped and the value of the deepest matched node.
            Assert.False(tree.Get(new[] { 1, 2, 9 }, out index, out value));
            // Index 2: keys 1 and 2 matched and 9 had no node, and [1, 2] holds matrix.
            Assert.Equal(2, index);
            Assert.Equal("matrix", value);

            // The predicate walk stops at the first valued node it rejects.
            var consumed = tree.Get(new[] { 1, 2, 3, 4 }, (v, i) => v != "matrix", out value);
            // The walk passes node 1, which has no value, then rejects matrix at node 2, so two
            // keys were consumed and value is the rejected one.
            Assert.Equal(2, consumed);
            Assert.Equal("matrix", value);

            // BreakWhenNoValueIsSet stops at the valueless node 1.
            consumed = tree.Get(new[] { 1, 2 }, (v, i) => true, out value, OrderedTreeFlags.BreakWhenNoValueIsSet);
            Assert.Equal(1, consumed);
            Assert.Null(value);

            // Remove takes away only the value at [1, 2]; the path below stays, so [1, 2, 3, 4] is
            // still found.
            Assert.True(tree.Remove(new[] { 1, 2 }));
            Assert.False(tree.Get(new[] { 1, 2 }, out index, out value));
            Assert.True(tree.Get(new[] { 1, 2, 3, 4 }, out index, out value));
        }

        [Fact]
        public void OrderedTree_InsertSetsTheValueOfAnExistingNode()
        {
            var tree = new OrderedTree<int, string>();
            tree.Insert(new[] { 1 }, "parent");
            tree.Insert(new[] { 1, 2, 3 }, "deep");

            // [1, 2] exists without a value below a valued parent.
            tree.Insert(new[] { 1, 2 }, "middle");
            Assert.True(tree.Get(new[] { 1, 2 }, out _, out var value));
            Assert.Equal("middle", value);

            // A second insert overrides the value.
            tree.Insert(new[] { 1, 2 }, "again");
            Assert.True(tree.Get(new[] { 1, 2 }, out _, out value));
            Assert.Equal("again", value);
            // Setting [1, 2] again leaves the value of the deeper node alone.
            Assert.True(tree.Get(new[] { 1, 2, 3 }, out _, out value));
            Assert.Equal("deep", value);
        }

        [Fact]
        public void BiDictionary_KeepsTheReverseMapInStep()
        {
            var map = new BiDictionary<string, int>();
            map.Add("one", 1);
            ((ICollection<KeyValuePair<string, int>>)map).Add(new KeyValuePair<string, int>("two", 2));

            // Both Add overloads fill the reverse map.
            Assert.Equal("one", map.Reverse[1]);
            Assert.Equal("two", map.Reverse[2]);

            // Setting an existing key drops its old reverse entry 1 and adds 10.
            map["one"] = 10;
            Assert.False(map.Reverse.ContainsKey(1));
            Assert.Equal("one", map.Reverse[10]);

            ((ICollection<KeyValuePair<string, int>>)map).Remove(new KeyValuePair<string, int>("two", 2));
            // Removing the pair through ICollection takes it out of both maps.
            Assert.False(map.Reverse.ContainsKey(2));

            // Removing through Reverse also takes the key out of the forward map, which leaves it
            // empty.
            map.Reverse.Remove(10);
            Assert.False(map.ContainsKey("one"));
            Assert.Equal(0, map.Count);
        }

        [Fact]
        public void ConcurrentRingBuffer_MoveWrapsAround()
        {
            var ring = new ConcurrentRingBuffer<string>(new[] { "a", "b", "c" });

            var seen = new List<string>();
            for (var i = 0; i < 4; i++)
            {
                seen.Add(ring.Peek);
                ring.Move();
            }

            Assert.Equal(new[] { "a", "b", "c", "a" }, seen);
            // Peek reads the item at the cursor and Move advances it. Four moves over three items
            // wrap once and stop at 4 mod 3 = 1.
            Assert.Equal(1, ring.Cursor);
        }

        [Fact]
        public void ConcurrentHashSet_AddsEachItemOnce()
        {
            using (var set = new ConcurrentHashSet<int>())
            {
                Assert.True(set.Add(1));
                Assert.False(set.Add(1));
                set.UnionWith(new[] { 2, 3 });
                // UnionWith adds 2 and 3 and ExceptWith takes 1 out, so the set holds 2 and 3.
                set.ExceptWith(new[] { 1 });

                Assert.True(set.SetEquals(new[] { 2, 3 }));
                Assert.True(set.Remove(2));
                Assert.DoesNotContain(2, set);
            }

            var slim = new ConcurrentHashSetSlim<int>();
            Assert.True(slim.Add(1));
            Assert.True(slim.Remove(1));
            // Remove reports false once the item is already gone.
            Assert.False(slim.Remove(1));
        }

        [Fact]
        public void WeakRefList_DropsCollectedItems()
        {
            var kept = new object();
            var list = new WeakRefList<object>();
            list.Insert(kept);
            // The second object is created in a method that is never inlined, so no local here
            // keeps it reachable.
            InsertUnreferenced(list);

            // Collect, run the finalizers, then collect again, so objects freed during
            // finalization are gone as well.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            // Shrink takes out dead entries, returns how many are alive and hands back the live
            // items.
            Assert.Equal(1, list.Shrink(out var alive));
            Assert.Same(kept, alive.Single());
            Assert.Equal(0, list.IndexOf(kept));
            // Keeps kept reachable until the assertions above are done.
            GC.KeepAlive(kept);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InsertUnreferenced(WeakRefList<object> list)
        {
            list.Insert(new object());
        }

        [Fact]
        public void InOutTree_RegistersNodesAndRemovesWholeSubtrees()
        {
            // A node's key is its value's length. So "xy" finds the node "ch", and "ab" is refused
            // because length 2 is taken.
            var tree = new InOutTree<int, string>(EqualityComparer<int>.Default, value => value.Length);
            var root = tree.Insert(null, "r");
            var child = tree.Insert(root, "ch");
            var grandChild = tree.Insert(child, "gch");

            Assert.Equal(new[] { "r", "ch", "gch" }, tree.GetPathWithNodeValues(grandChild));
            Assert.Same(child, tree.GetNodeOrDefault("xy"));
            Assert.Throws<ArgumentException>(() => tree.Insert(root, "ab"));

            // Removing a node takes its whole subtree out of the index, so "gch" and "ch" are gone
            // and root is left with no children.
            tree.Remove(child);

            Assert.False(tree.Contains("gch"));
            Assert.Null(tree.GetNodeOrDefault("ch"));
            Assert.True(root.IsLeaf);

            // A removed subtree inserted at another depth takes depths from its new place.
            var other = tree.Insert(tree.Insert(root, "four"), "fives");
            // Inserting the node itself re-attaches the removed subtree under other; grandChild
            // keeps its identity and its new path.
            tree.Insert(other, child);
            Assert.Equal(new[] { "r", "four", "fives", "ch", "gch" }, tree.GetPathWithNodeValues(grandChild));
        }
    }
}
