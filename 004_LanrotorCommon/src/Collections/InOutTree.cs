/*
 * Keeps a tree of values whose nodes are also indexed in a flat dictionary by a key derived from
 * each value, so a lookup by value is direct while parent and child links give the structure. Each
 * mutating method keeps both views in step. Insert links a node under its parent and then
 * registers it, and for an existing node also its whole subtree. Remove detaches a node and
 * unregisters it with all its descendants. Keys must be unique across the whole tree, not just
 * among siblings, because all nodes share one dictionary. Clone copies the node graph recursively
 * and then rebuilds the dictionary from the collected copies.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Lanrotor.Common.Validation;

using static Lanrotor.Common.Validation.Contract;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// A tree with values of type <typeparamref name="TValue"/>, which are mapped to its node keys 
    /// via a value to key converter.
    /// </summary>
    public sealed class InOutTree<TKey, TValue> : ICloneable<InOutTree<TKey, TValue>>
    {
        /// <summary>
        /// Register of every node currently in the tree, keyed by the converted value;
        /// Dictionary.Add throws on a repeated key, which is what makes keys unique tree-wide.
        /// </summary>
        private readonly Dictionary<TKey, Node> _nodes;
        /// <summary>
        /// Derives a node's key from its value; every insert, lookup and remove goes through it, so
        /// it must return the same key for a given value each time.
        /// </summary>
        private readonly ITypeConverter<TValue, TKey> _valueToKey;
        /// <summary>
        /// Kept so that new nodes and clones use the same key equality as the register.
        /// </summary>
        private readonly IEqualityComparer<TKey> _comparer;

        /// <summary>
        /// Null until the first insert with a null parent, and null again after Discard or after
        /// removing the root node.
        /// </summary>
        private Node _root;

        /// <summary>
        /// Creates a new tree.
        /// </summary>
        public InOutTree(
            IEqualityComparer<TKey> comparer, 
            Func<TValue, TKey> valueToKey) : 
            this(
                comparer,
                TypeConverter.Create(
                    ArgumentNotNullPassthrough(valueToKey, nameof (valueToKey))
                )
            )
        { }

        public InOutTree(
            IEqualityComparer<TKey> comparer,
            ITypeConverter<TValue, TKey> valueToKey)
        {
            ArgumentNotNull(comparer, nameof(comparer));
            ArgumentNotNull(valueToKey, nameof(valueToKey));

            this._nodes = new Dictionary<TKey, Node>(comparer: comparer);
            this._valueToKey = valueToKey;
            this._comparer = comparer;
        }

        public Node Root
        {
            get
            {
                return this._root;
            }
        }

        /// <summary>
        /// Drops the register and the root reference only; the node objects are not modified, so
        /// references held elsewhere still see their old links.
        /// </summary>
        public void Discard()
        {
            this._nodes.Clear();
            this._root = null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(TValue value)
        {
            // Matches by key, so a different value that converts to the same key also counts as
            // contained.
            return this._nodes.ContainsKey(this._valueToKey.Convert(value));
        }

        /// <summary>
        /// Creates a new node for the value under parent, or as the root when parent is null; the
        /// private overload does the checks and registration.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Node Insert(Node parent, TValue value)
        {
            return this.Insert(
                parent: parent,
                key: this._valueToKey.Convert(value),
                value: value
            );
        }

        /// <summary>
        /// Attaches an already built node, together with any subtree it holds, and registers it and
        /// all its descendants. A node removed with Remove keeps its successors, so a detached
        /// subtree can be put back whole this way.
        /// </summary>
        public Node Insert(Node parent, Node successor)
        {
            ArgumentNotNull(successor, nameof(successor));

            TKey key = this._valueToKey.Convert(
                source: successor.Value
            );

            if (parent == null)
            {
                // Root placement needs an empty tree and a node without predecessor; Reparent with
                // a null predecessor then sets its depth to 0.
                IsTrue<InvalidOperationException>(this._root == null, () => new InvalidOperationException("A parent is already set."));
                IsTrue<InvalidOperationException>(successor.Predecessor == null, () => new InvalidOperationException("The new root must not have a predecessor."));
                successor.Reparent(key, null);
                this._root = successor;
            }
            else
            {
                // Reparent also recomputes the depths of this node and its descendants.
                successor.Reparent(key, parent);
            }

            // The node itself is registered here and its descendants by the recursive walk below;
            // any key already present makes Add throw.
            this._nodes.Add(key, successor);
            successor.ForEachSuccessor(RegisterRecursively);
            return successor;
        }

        public void Remove(Node node)
        {
            ArgumentNotNull(node, nameof(node));

            TKey key = this._valueToKey.Convert(
                source: node.Value
            );

            // Remove in register
            this._nodes.Remove(key);

            // Remove us as a successor of our predecessor
            if (node.Predecessor != null)
            {
                // Node.Remove also clears the node's predecessor link but leaves its Depth as it
                // was.
                node.Predecessor.Remove(key, node.Value);
            }

            // If node was our root node
            if (ReferenceEquals(this._root, node))
                this._root = null;

            // Remove any subsequent nodes from our register as well
            node.ForEachSuccessor(this.UnregisterRecursively);
        }

        /// <summary>
        /// Returns null when no node is registered under the value's key.
        /// </summary>
        public Node GetNodeOrDefault(TValue value)
        {
            TKey key = this._valueToKey.Convert(value);

            Node node = null;
            this._nodes.TryGetValue(key, out node);

            return node;
        }

        /// <summary>
        /// Allocates exactly Depth + 1 slots and fills them from the topmost node down to node.
        /// </summary>
        public Node[] GetPath(Node node)
        {
            ArgumentNotNull(node, nameof(node));

            int length;
            return this.GetPath(node, new Node[node.Depth + 1], 0, out length);
        }

        /// <summary>
        /// Walks from node up through its predecessors, writing backwards from offset + Depth, so
        /// buffer[offset] ends up as the topmost node and buffer[offset + Depth] as node itself.
        /// Example: for A, B, C where C has depth 2 and offset is 1, C goes to 3, B to 2, A to 1,
        /// and length is 3. The buffer must hold at least offset + Depth + 1 elements, and the walk
        /// relies on Depth matching the number of predecessors.
        /// </summary>
        public Node[] GetPath(Node node, Node[] buffer, int offset, out int length)
        {
            ArgumentNotNull(node, nameof(node));
            ArgumentNotNull(buffer, nameof(buffer));

            length = node.Depth + 1;

            int i = offset + node.Depth;
            while(node != null)
            {
                buffer[i--] = node;
                node = node.Predecessor;
            }

            return buffer;
        }

        public TValue[] GetPathWithNodeValues(Node node)
        {
            ArgumentNotNull(node, nameof(node));

            int length;
            return this.GetPathWithNodeValues(node, new TValue[node.Depth + 1], 0, out length);
        }

        /// <summary>
        /// Same walk as GetPath, storing each node's Value instead of the node.
        /// </summary>
        public TValue[] GetPathWithNodeValues(Node node, TValue[] buffer, int offset, out int length)
        {
            ArgumentNotNull(node, nameof(node));
            ArgumentNotNull(buffer, nameof(buffer));

            length = node.Depth + 1;

            int i = offset + node.Depth;
            while (node != null)
            {
                buffer[i--] = node.Value;
                node = node.Predecessor;
            }

            return buffer;
        }


        /// <summary>
        /// Visits every registered node in dictionary order, not tree order. With allowAsync,
        /// Parallel.ForEach runs the callback on several threads at once, so it must tolerate
        /// concurrent calls; in either mode it must not insert or remove nodes while the dictionary
        /// is being enumerated.
        /// </summary>
        public void IterateUnordered(Action<Node> callback, bool allowAsync)
        {
            if (allowAsync)
            {
                Parallel.ForEach(this._nodes.Values, node => callback(node));
            }
            else
            {
                foreach (Node node in this._nodes.Values)
                {
                    callback(node);
                }
            }
        }

        /// <summary>
        /// An empty tree clones to a new empty tree that shares the same comparer and converter.
        /// </summary>
        public InOutTree<TKey, TValue> Clone()
        {
            if (this.Root == null)
            {
                return new InOutTree<TKey, TValue>(this._comparer, this._valueToKey);
            }

            // Collects every node copy made by the recursive Node.Clone, root included, so the new
            // tree's register can be filled from it.
            ConcurrentBag<Node> clones = new ConcurrentBag<Node>();
            // Values are handed to the copies as they are, so reference-type values are shared
            // between both trees; only the node structure is new.
            return new InOutTree<TKey, TValue>(this.Root.Clone(null, clones, this._valueToKey), this._comparer, this._valueToKey, clones);
        }

        private InOutTree(
            Node root, 
            IEqualityComparer<TKey> comparer, 
            ITypeConverter<TValue, TKey> valueToKey,
            IEnumerable<Node> nodes)
        {
            this._root = root;
            this._comparer = comparer;
            this._valueToKey = valueToKey;
            // Keys each copied node by its converted value, then copies that into a dictionary
            // using the tree's comparer; ToDictionary throws if two copies produce the same key.
            this._nodes = new Dictionary<TKey, Node>(
                nodes.ToDictionary(value => valueToKey.Convert(value.Value)),
                comparer
            );
        }


        /// <summary>
        /// With no parent, creates the root, which is allowed only while the tree is empty;
        /// otherwise the parent creates and links the child and throws if it already has a
        /// successor under this key. The new node is registered last.
        /// </summary>
        private Node Insert(Node parent, TKey key, TValue value)
        {
            Node node = null;

            // If no parent is given this node must not have been 
            // added to the register yet
            if (parent == null)
            {
                IsTrue<InvalidOperationException>(this._root == null, () => new InvalidOperationException("A root is already set."));
                node = this._root = new Node(null, value, this._comparer);
            }
            else
            {
                node = parent.Insert(key, value);
            }

            this._nodes.Add(key, node);
            return node;
        }
        /// <summary>
        /// Removes the node first and then recurses into its successors, so a whole subtree leaves
        /// the register.
        /// </summary>
        private void UnregisterRecursively(TKey key, Node node)
        {
            this._nodes.Remove(key);
            node.ForEachSuccessor(this.UnregisterRecursively);
        }

        /// <summary>
        /// Mirror of UnregisterRecursively, used when an existing subtree is inserted.
        /// </summary>
        private void RegisterRecursively(TKey key, Node node)
        {
            this._nodes.Add(key, node);
            node.ForEachSuccessor(this.RegisterRecursively);
        }

        InOutTree<TKey, TValue> ICloneable<InOutTree<TKey, TValue>>.Clone()
        {
            return this.Clone();
        }

        /// <summary>
        /// Represents a node of the tree.
        /// </summary>
        [DebuggerDisplay("{Value}")]
        public sealed class Node
        {
            /// <summary>
            /// A node holds its value, a link up to its predecessor, its distance from the root and
            /// its successors keyed the same way as the register; only the tree changes these
            /// links, through the internal members.
            /// </summary>
            private readonly TValue _value;
            private readonly Dictionary<TKey, Node> _successors;
            /// <summary>
            /// Root is 0 and each level adds 1; kept current by Reparent and UpdateSuccessorDepths.
            /// </summary>
            private int _depth;
            private Node _predecessor;

            internal Node(Node predecessor, TValue value, IEqualityComparer<TKey> comparer)
            {
                // With no predecessor this gives 1 + -1 = 0; under a node of depth 2 it gives 3.
                this._depth = 1 + (predecessor?.Depth ?? -1);
                this._value = value;
                this._predecessor = predecessor;
                this._successors = new Dictionary<TKey, Node>(
                    comparer: comparer
                );
            }

            public int Depth
            {
                get
                {
                    return this._depth;
                }
            }

            public TValue Value
            {
                get
                {
                    return this._value;
                }
            }

            public Node Predecessor
            {
                get
                {
                    return this._predecessor;
                }
            }

            public int Count
            {
                get
                {
                    return this._successors.Count;
                }
            }

            public IEnumerable<Node> Successors
            {
                get
                {
                    return this._successors.Values;
                }
            }

            public bool IsLeaf
            {
                get
                {
                    return this._successors.Count == 0;
                }
            }

            /// <summary>
            /// Depths are fixed first; then the node leaves its old predecessor's successors and
            /// joins the new one's under key, where Add throws if that key is already taken.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            internal void Reparent(TKey key, Node predecessor)
            {
                // This node's depth is updated, and the depths of its successors follow from it.
                this._depth = 1 + (predecessor?.Depth ?? -1);
                this.UpdateSuccessorDepths();

                this._predecessor?._successors.Remove(key);
                this._predecessor = predecessor;
                this._predecessor?._successors.Add(key, this);
            }

            /// <summary>
            /// Recursively sets each descendant to its parent's depth plus one; moving a node to
            /// depth 1 makes its children 2 and its grandchildren 3.
            /// </summary>
            private void UpdateSuccessorDepths()
            {
                foreach (Node successor in this._successors.Values)
                {
                    successor._depth = this._depth + 1;
                    successor.UpdateSuccessorDepths();
                }
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            internal Node Insert(TKey key, TValue value)
            {
                // Passes on this node's comparer so every level agrees on key equality.
                Node child = new Node(
                      predecessor: this,
                      value: value,
                      comparer: this._successors.Comparer
                 );

                this._successors.Add(key, child);
                return child;
            }

            /// <summary>
            /// Returns the detached successor, or null when none is stored under key; the value
            /// argument plays no part.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            internal Node Remove(TKey key, TValue value)
            {
                Node node = null;

                if (this._successors.TryGetValue(key, out node))
                {
                    this._successors.Remove(key);
                    node._predecessor = null;
                }

                return node;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            internal void ForEachSuccessor(Action<TKey, Node> callback)
            {
                // Passes each successor along with its key, which the register callbacks need.
                ForEach.Sequential(this._successors, tuple => callback(tuple.Key, tuple.Value));
            }

            /// <summary>
            /// Copies this node and, through the private constructor, its entire subtree; each copy
            /// adds itself to clones only after its successors are copied, so children enter the
            /// bag before their parents.
            /// </summary>
            internal Node Clone(Node predecessor, ConcurrentBag<Node> clones, ITypeConverter<TValue, TKey> valueToKey)
            {
                Node clone = new Node(predecessor, this._value, this._successors.Values, this._successors.Comparer, clones, valueToKey);
                clones.Add(clone);
                return clone;
            }

            /// <summary>
            /// Depth is set before the successors are cloned with this copy as their predecessor,
            /// so each child's depth is computed from it; the child keys are recomputed from the
            /// values with valueToKey.
            /// </summary>
            private Node(Node predecessor, TValue value, IEnumerable<Node> successorsToClone, IEqualityComparer<TKey> comparer, ConcurrentBag<Node> clones, ITypeConverter<TValue, TKey> valueToKey)
            {
                this._depth = 1 + (predecessor?.Depth ?? -1);
                this._value = value;
                this._predecessor = predecessor;
                this._successors = successorsToClone
                    .Select(successor => successor.Clone(this, clones, valueToKey))
                    .ToDictionary(node => valueToKey.Convert(node.Value), comparer);
            }
        }
    }
}
