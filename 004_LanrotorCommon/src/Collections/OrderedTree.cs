/*
 * Maps sequences of keys to values with a prefix tree whose children are kept sorted in a
 * SortedDictionary per node. Insert walks the sequence, creating missing nodes, and stores the
 * value on the last one. Remove clears or drops that last node, and the Get overloads walk the
 * same way and report how far the sequence matched. A node's value is read-only, so setting or
 * clearing one replaces the node in its parent with a copy that shares the same child dictionary,
 * keeping everything below it in place. Intermediate nodes emptied by a removal stay in the tree.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;

using static Lanrotor.Common.Validation.Contract;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// Uses a word to map to a value
    /// </summary>
    [SuppressMessage("ReSharper", "LoopCanBePartlyConvertedToQuery")]
    [SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")]
    public sealed class OrderedTree<T, V>
    {
        /// <summary>
        /// The root never holds a value of its own; its children are the first elements of every
        /// stored sequence.
        /// </summary>
        private readonly HeapNode _root;

        public OrderedTree(IComparer<T> comparer)
        {
            ArgumentNotNull(comparer, nameof(comparer));

            this._root = new HeapNode(comparer);
        }

        /// <summary>
        /// Uses the default comparer of T, so T must be comparable for children to be sorted.
        /// </summary>
        public OrderedTree()
        {
            this._root = new HeapNode();
        }

        public void Clear()
        {
            this._root.Clear();
        }

        /// <summary>
        /// Inserts the given sequence into the tree. The sequence will be terminated
        /// and value will be set. If passed a second time, the value will be overriden.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="value"></param>
        /// <returns>Whether the sequence was already part of this tree or not.</returns>
        public bool Insert(T[] path, V value)
        {
            ArgumentNotNull(path, nameof(path));
            Argument(path.Length != 0, nameof(path.Length));

            return this.InsertInternal(path, 0, path.Length, value);
        }

        /// <summary>
        /// Inserts the given sub-sequence into the tree. The sequence will be terminated
        /// and value will be set. If passed a second time, the value will be overriden.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <param name="value"></param>
        /// <returns>Whether the sequence was already part of this tree or not.</returns>
        public bool Insert(T[] path, int offset, int length, V value)
        {
            ArgumentNotNull(path, nameof(path));
            ArgumentWithinRange(path, offset, length);
            Argument(length > 0, nameof(length));

            return this.InsertInternal(path, offset, length, value);
        }

        public bool Remove(T[] path)
        {
            ArgumentNotNull(path, nameof(path));
            Argument(path.Length != 0, nameof(path.Length));

            return this.RemoveInternal(path, 0, path.Length);
        }

        public bool Remove(T[] path, int offset, int length)
        {
            ArgumentNotNull(path, nameof(path));
            ArgumentWithinRange(path, offset, length);
            Argument(length > 0, nameof(length));

            return this.RemoveInternal(path, offset, length);
        }

        public bool Get(T[] path, out int index, out V result)
        {
            ArgumentNotNull(path, nameof(path));

            return this.GetInternal(path, 0, path.Length, out index, out result);
        }

        public bool Get(T[] path, int offset, int length, out int index, out V result)
        {
            ArgumentNotNull(path, nameof(path));
            ArgumentWithinRange(path, offset, length);

            return this.GetInternal(path, offset, length, out index, out result);
        }

        public int Get(T[] path, Func<V, int, bool> predicate, out V result, OrderedTreeFlags flags = OrderedTreeFlags.None)
        {
            ArgumentNotNull(path, nameof(path));

            return this.GetInternal(path, 0, path.Length, predicate, out result, flags);
        }

        public int Get(T[] path, int offset, int length, Func<V, int, bool> predicate, out V result, OrderedTreeFlags flags = OrderedTreeFlags.None)
        {
            ArgumentNotNull(path, nameof(path));
            ArgumentNotNull(predicate, nameof(predicate));
            ArgumentWithinRange(path, offset, length);
            
            return this.GetInternal(path, offset, length, predicate, out result, flags);
        }

        /// <summary>
        /// Example: with [a, b] mapped to 1, inserting [a] with 2 finds node a already present,
        /// replaces it with a copy holding 2 that still has b below it, and [a, b] still yields 1.
        /// </summary>
        private bool InsertInternal(T[] path, int offset, int length, V value)
        {
            bool isNewHeapNode = false;

            HeapNode node = this._root;

            int i = 0;
            // Every element except the last gets a node without value, created only if absent.
            for (; i < length - 1; i++)
            {
                node = node.GetOrAdd(path[offset + i], out isNewHeapNode);
            }

            // A new last node is created with the value directly; an existing one leaves
            // isNewHeapNode false and is swapped for a valued copy below.
            HeapNode last = node.GetOrAdd(path[offset + i], out isNewHeapNode, value);

            // If the last node already existed before (as an intermediate node or
            // with an earlier value), we need to set its value
            if(!isNewHeapNode)
            {
                last = last.CloneWithValue(value);
                node.ReplaceOrSet(path[offset + i], last);

                // Return true, as the value was just updated and not all nodes
                // were added.
                return true;
            }

            return isNewHeapNode;
        }

        /// <summary>
        /// Walks to the parent of the last element and returns false if any step is missing. A last
        /// node without children is dropped; one with children is replaced by a copy without value,
        /// so longer sequences through it survive. True is returned whenever the last node exists,
        /// even if it held no value.
        /// </summary>
        private bool RemoveInternal(T[] path, int offset, int length)
        {
            HeapNode node = this._root;

            for (int i = 0; i < length - 1; i++)
            {
                if (!node.Get(path[offset + i], out node))
                    return false;
            }

            HeapNode leaf = null;
            T key = path[offset + length - 1];
            if (node.Get(key, out leaf))
            {
                if (leaf.IsLeaf)
                {
                    node.Remove(key);
                }
                else
                {
                    leaf = leaf.CloneWithoutValue();
                    node.ReplaceOrSet(key, leaf);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks the whole range; on success returns whether the final node holds a value. On a
        /// miss, index is the number of elements matched and result the value of the deepest
        /// matched node, default when it had none. Example: with [a] mapped to 2 and [a, b] to 1,
        /// looking up [a, b, c] returns false with index 2 and result 1. An empty range returns
        /// false with index 0.
        /// </summary>
        private bool GetInternal(T[] path, int offset, int length, out int index, out V result)
        {
            HeapNode node = this._root;

            if (length < 1)
            {
                index = 0;
                result = default(V);
                return false;
            }

            for (index = 0; index < length; index++)
            {
                // Taken before each step, so after a failed step result still holds the value of
                // the last node reached.
                result = node.Value;
                if (!node.Get(path[offset + index], out node))
                    return false;
            }

            result = node.Value;
            return node.HasValue;
        }

        /// <summary>
        /// Walks the range, testing each reached node with predicate(value, position), and returns
        /// how many elements were consumed. Without flags a node lacking a value never stops the
        /// walk; with BreakWhenNoValueIsSet such a node stops it too. On a stop, the count includes
        /// that node and result is its value; a missing child returns the count so far with result
        /// default. Example: for [a, b, c] where only b has a value and predicate rejects it, the
        /// result is 2 with b's value.
        /// </summary>
        private int GetInternal(T[] path, int offset, int length, Func<V, int, bool> predicate, out V result, OrderedTreeFlags flags)
        {
            HeapNode node = this._root;

            int i = 0;

            Func<HeapNode, int, bool> loopBreakPredicate = null;
            if ((flags & OrderedTreeFlags.BreakWhenNoValueIsSet) != 0)
            {
                loopBreakPredicate = (heap, index) => !heap.HasValue || !predicate(heap.Value, index);
            }
            else
            {
                loopBreakPredicate = (heap, index) => heap.HasValue ? !predicate(heap.Value, index) : false;
            }

            if(length < 1)
            {
                result = default(V);
                return i;
            }

            while (i < length)
            {
                if (!node.Get(path[offset + i], out node))
                {
                    result = default(V);
                    return i;
                }

                if (loopBreakPredicate(node, i))
                {
                    ++i;
                    break;
                }

                i++;
            }

            // Reached only when the whole range was walked without a stop, so the return equals
            // length and result is the last node's value.
            result = node.Value;
            return i;
        }

        /// <summary>
        /// Value and HasValue are fixed at construction, so changes go through CloneWithValue and
        /// CloneWithoutValue, which reuse this node's child dictionary instead of copying it.
        /// </summary>
        private sealed class HeapNode
        {
            private readonly SortedDictionary<T, HeapNode> _children;
            private readonly bool _hasValue;
            private readonly V _value;

            public HeapNode()
            {
                this._value = default(V);
                this._hasValue = false;
                this._children = new SortedDictionary<T, HeapNode>();
            }
            public HeapNode(IComparer<T> comparer)
            {
                this._value = default(V);
                this._hasValue = false;
                this._children = new SortedDictionary<T, HeapNode>(comparer);
            }
            public HeapNode(IComparer<T> comparer, V value)
            {
                this._value = value;
                this._hasValue = true;
                this._children = new SortedDictionary<T, HeapNode>(comparer);
            }

            public bool IsLeaf => this._children.Count == 0;

            public V Value => this._value;

            public bool HasValue => this._hasValue;

            public void Clear()
            {
                this._children.Clear();
            }

            public HeapNode CloneWithValue(V value)
            {
                return new HeapNode(value, this._children);
            }
            public HeapNode CloneWithoutValue()
            {
                return new HeapNode(this._children);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Get(T key, out HeapNode node) => this._children.TryGetValue(key, out node);

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public HeapNode GetOrAdd(T key, out bool isNewHeapNode)
            {
                HeapNode node = null;

                isNewHeapNode = !this._children.TryGetValue(key, out node);
                // New children take this node's comparer, so the whole tree sorts with the
                // comparer given to the root.
                if (isNewHeapNode)
                    this._children[key] = node = new HeapNode(this._children.Comparer);

                return node;
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public HeapNode GetOrAdd(T key, out bool isNewHeapNode, V value)
            {
                HeapNode node = null;

                isNewHeapNode = !this._children.TryGetValue(key, out node);
                if (isNewHeapNode)
                    this._children[key] = node = new HeapNode(this._children.Comparer, value);


                return node;
            }
            /// <summary>
            /// Overwrites or adds the child under key; used to swap in a copy after a value change.
            /// </summary>
            public void ReplaceOrSet(T key, HeapNode child)
            {
                this._children[key] = child;
            }
            public void Remove(T key)
            {

                this._children.Remove(key);
            }

            private HeapNode(V value, SortedDictionary<T, HeapNode> children)
            {
                this._value = value;
                this._hasValue = true;
                this._children = children;
            }

            /// <summary>
            /// _value keeps its default, so Value reads as default whenever HasValue is false.
            /// </summary>
            private HeapNode(SortedDictionary<T, HeapNode> children)
            {
                this._hasValue = false;
                this._children = children;
            }
        }
    }
}
