/*
 * Extends InOutTree with two chain operations: removing the run of nodes that ends at a given
 * node, and merging a sequence of values as a chain under a predecessor while reusing nodes
 * already present.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Collections.Extensions
{
    public static class InOutTreeExtensions
    {
        public static int RemoveWhileLeaf<TKey, TValue>(
            this InOutTree<TKey, TValue> t,
            InOutTree<TKey, TValue>.Node node)
        {
            Contract.ArgumentNotNull(t, "t");

            if (node == null)
            {
                return 0;
            }

            // head is the highest node reached while Count stays below 2; for a node at depth 5
            // whose ancestors at depths 4 and 3 have Count 1 and at depth 2 has Count 3, head sits
            // at depth 3 and 3 is returned.
            var head = GetInnerListHead(t, node);
            var count = node.Depth - head.Depth;

            t.Remove(head);
            return 1 + count;
        }

        public static void Merge<TKey, TValue>(
            this InOutTree<TKey, TValue> t,
            InOutTree<TKey, TValue>.Node predecessor,
            IEnumerable<TValue> path)
        {
            Contract.ArgumentNotNull(t, "t");
            Contract.ArgumentNotNull(path, "path");
            Contract.IsTrue<InvalidOperationException>(
                predecessor == null || t.Contains(predecessor.Value),
                () => new InvalidOperationException(String.Format("{0} is not an element of the tree.", "predecessor")));

            foreach (var l in path)
            {
                // A value already in the tree is reused, not inserted again, and still becomes the
                // predecessor of the next value wherever it sits.
                var node = t.GetNodeOrDefault(l);
                if (node == null)
                {
                    node = t.Insert(predecessor, l);
                }

                predecessor = node;
            }
        }

        private static InOutTree<TKey, TValue>.Node GetInnerListHead<TKey, TValue>(
            InOutTree<TKey, TValue> t,
            InOutTree<TKey, TValue>.Node node)
        {
            Contract.ArgumentNotNull(t, "t");
            Contract.ArgumentNotNull(node, "node");

            var head = node;
            for (; node != null && node.Count < 2; node = node.Predecessor)
            {
                head = node;
            }

            return head;
        }
    }
}
