/*
 * Represents a path of integers that addresses an entity in a tree, where each element is the
 * Identifier number of one entity, from the root down. A path is built from an entity by walking
 * up its parents, parsed from dotted text or assembled from arrays. Paths can then be trimmed,
 * extended, compared and tested for ancestry. Lookup and LookupWhile follow the same path back
 * down from a root node, descending only through entities that the NodeOrNull visitor returns as
 * INode. No member writes to the stored array after construction, which is what lets the hash be
 * computed lazily once.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Lanrotor.Common;
    using Lanrotor.Common.Collections;
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Memory;
    using Lanrotor.Common.Validation;

    [DebuggerDisplay("ObjectIdentifier(Path = {_path})")]
    public sealed class ObjectIdentifier
        : IReadOnlyList<int>, IEquatable<ObjectIdentifier>, IComparable<ObjectIdentifier>
    {
        /// <summary>
        /// A zero-length path, for which IsEmpty is true and Lookup returns null.
        /// </summary>
        public static readonly ObjectIdentifier Empty = new ObjectIdentifier(new int[0]);

        private readonly int[] _path;

        /// <summary>
        /// Computed on the first GetHashCode call and reused afterwards.
        /// </summary>
        private readonly Lazy<int> _hash;

        public ObjectIdentifier(IEntity entity)
        {
            Contract.ArgumentNotNull(entity, "entity");

            // The Factory visitor decides how the path is assembled for each kind of entity.
            _path = Factory.Create(entity);
            _hash = CreateLazyHash();
        }

        public ObjectIdentifier(IEnumerable<int> path)
        {
            Contract.ArgumentNotNull(path, "path");

            _path = path.AsArray();
            _hash = CreateLazyHash();
        }

        public ObjectIdentifier(params int[] path)
        {
            Contract.ArgumentNotNull(path, "path");

            // Stores the given array itself rather than a copy, so the caller and this instance
            // share it.
            _path = path;
            _hash = CreateLazyHash();
        }

        public ObjectIdentifier(int[] path, int offset, int length)
        {
            Contract.ArgumentNotNull(path, "path");

            int[] instance = new int[length];
            Array.Copy(path, offset, instance, 0, length);

            _path = instance;
            _hash = CreateLazyHash();
        }

        public bool IsEmpty
        {
            get
            {
                return _path.Length == 0;
            }
        }

        public int Count
        {
            get
            {
                return _path.Length;
            }
        }

        public int[] AsArray
        {
            get
            {
                // Returns the stored array itself, not a copy.
                return _path;
            }
        }

        public int this[int index]
        {
            get
            {
                return _path[index];
            }
        }

        public static ObjectIdentifier Parse(string value)
        {
            Contract.ArgumentNotNull(value, "value");

            int index = 0;
            int count = value.Length;
            List<int> list = new List<int>();

            // The out argument overwrites index with the position where the number's parse
            // stopped. The loop increment then moves one character on before the next number is
            // read.
            for (; index < count; index++)
            {
                list.Add((int)PositiveInteger.Parse(value, index, count - index, '.', PositiveInteger.Flags.None, out index));
            }

            return new ObjectIdentifier(list);
        }

        public ObjectIdentifier Tail(int count)
        {
            Contract.Argument(count <= Count, "count");

            return new ObjectIdentifier(_path.CopyToNewArray(Count - count, count));
        }

        public ObjectIdentifier Head(int count)
        {
            Contract.Argument(count <= Count, "count");

            return new ObjectIdentifier(_path.CopyToNewArray(0, count));
        }

        public ObjectIdentifier Append(int number)
        {
            int[] instance = new int[Count + 1];
            // The new number fills the last slot and the old path fills the front, so 1.2 with
            // Append(7) gives 1.2.7.
            instance[Count] = number;

            Array.Copy(_path, instance, Count);

            return new ObjectIdentifier(instance);
        }

        public ObjectIdentifier Append(params int[] numbers)
        {
            return Append(numbers, 0, numbers.Length);
        }

        public ObjectIdentifier Append(int[] numbers, int offset, int length)
        {
            int[] instance = new int[Count + length];

            Array.Copy(_path, 0, instance, 0, Count);
            // The appended slice follows the existing elements; for example, 1.2 with numbers
            // {5,6,7}, offset 1 and length 2 gives 1.6.7.
            Array.Copy(numbers, offset, instance, Count, length);

            return new ObjectIdentifier(instance);
        }

        /// <summary>
        ///  Returns true if the current path mapped to be a parent of the other path.
        /// </summary>
        public bool IsParentOf(ObjectIdentifier other)
        {
            int count = other.Count;

            if (Count < count)
            {
                for (int i = 0; i < Count; i++)
                {
                    if (_path[i] != other._path[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            return false;
        }

        public bool IsChildOf(ObjectIdentifier other)
        {
            return other.IsParentOf(this);
        }

        public T LookupWhile<T>(INode root, Func<IEntity, int, bool> predicate, out int count) where T : class, IEntity
        {
            return LookupWhile(root, predicate, out count) as T;
        }

        public IEntity LookupWhile(INode root, Func<IEntity, int, bool> predicate, out int count)
        {
            count = 0;

            // The first element must be the root's own number, otherwise the result is null and
            // count stays 0.
            if (_path.Length == 0 || _path[0] != root.Identifier.Number)
            {
                return null;
            }

            // The predicate receives the entity and its position in the path. The walk stops at
            // the first entity for which it returns false, and that entity is returned, with count
            // covering it.
            if (!predicate(root, 0))
            {
                count = 1;
                return root;
            }

            IEntity entity = root;
            count = 1;

            while (count < _path.Length)
            {
                // Copied into a local so the lambda reads this step's position.
                int index = count;

                INode node = NodeOrNull.Get(entity);

                if (node != null)
                {
                    entity = node.Children.FirstOrDefault(child => child.Identifier.Number == _path[index]);
                }
                else
                {
                    entity = null;
                }

                if (entity != null)
                {
                    if (!predicate(entity, count))
                    {
                        count++;
                        return entity;
                    }
                }
                else
                {
                    // A missing child or a non-node parent ends the walk with null. For path
                    // 1.4.2, if child 2 is absent under 4, the result is null with count 2.
                    return null;
                }

                count++;
            }

            // Reached when the predicate held at every step, so the deepest entity is returned and
            // count equals the path length.
            return entity;
        }

        public IEntity Lookup(INode root)
        {
            int count = _path.Length;

            // A null root or an empty path gives null; a one-element path resolves only to the
            // root itself.
            if (root == null || count == 0)
            {
                return null;
            }
            else if (count == 1)
            {
                if (root.Identifier.Number != _path[0])
                {
                    return null;
                }

                return root;
            }
            else if (count > 1)
            {
                if (_path[0] == root.Identifier.Number)
                {
                    IEnumerable<IEntity> children = root.Children;
                    IEntity entity = null;

                    for (int i = 1; i < count; i++)
                    {
                        // FirstOrDefault runs immediately, so the lambda reads i for this
                        // iteration only. A missing child leaves entity null.
                        entity = children.FirstOrDefault(item => item.Identifier.Number == _path[i]);

                        // The last element may be any entity kind, so it is returned without the
                        // node check.
                        if (i + 1 == count)
                        {
                            break;
                        }

                        // Intermediate entities must be INode. A null or non-node entity ends the
                        // lookup with null, e.g. a parameter in the middle of the path.
                        INode node = NodeOrNull.Get(entity);

                        if (node == null)
                        {
                            return null;
                        }

                        children = node.Children;
                    }

                    return entity;
                }
            }

            return null;
        }

        public T Lookup<T>(INode root) where T : class, IEntity
        {
            return Lookup(root) as T;
        }

        public override bool Equals(object obj)
        {
            // Anything other than an ObjectIdentifier, including null, yields false.
            return obj != null
                && obj.GetType() == GetType()
                && Equals(obj as ObjectIdentifier);
        }

        public override int GetHashCode()
        {
            return _hash.Value;
        }

        public override string ToString()
        {
            return string.Join(".", _path);
        }

        public static bool operator ==(ObjectIdentifier x, ObjectIdentifier y)
        {
            // Both null counts as equal; exactly one null counts as unequal.
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }

            return (object)x != null && (object)y != null && x.Equals(y);
        }

        public static bool operator !=(ObjectIdentifier x, ObjectIdentifier y)
        {
            return !(x == y);
        }

        private Lazy<int> CreateLazyHash()
        {
            return new Lazy<int>(() =>
            {
                // Shifts the running value left by three bits and XORs in each element, e.g. 1.2
                // gives (1<<3)^2 = 10 and 1.2.3 gives (10<<3)^3 = 83.
                return _path.Aggregate(0, (i, o) => (i << 3) ^ o);
            });
        }

        private static IEnumerable<int> GetPathInAscendingOrder(INode node)
        {
            // Yields the node's number, then each ancestor's, up to the root, so the sequence runs
            // bottom-up and callers reverse it.
            while (node != null)
            {
                yield return node.Identifier.Number;
                node = node.Parent;
            }
        }

        int IReadOnlyCollection<int>.Count
        {
            get
            {
                return Count;
            }
        }

        int IReadOnlyList<int>.this[int index]
        {
            get
            {
                return this[index];
            }
        }

        IEnumerator<int> IEnumerable<int>.GetEnumerator()
        {
            return new ArrayEnumerator<int>(_path);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new ArrayEnumerator<int>(_path);
        }

        #region IEquatable<ObjectIdentifier> Members

        public bool Equals(ObjectIdentifier other)
        {
            // The length check runs first so the element-by-element comparison runs only when
            // counts match.
            return (object)other != null && Count == other.Count && other.SequenceEqual(this);
        }

        #endregion

        #region IComparable<ObjectIdentifier> Members

        public int CompareTo(ObjectIdentifier other)
        {
            // Shorter paths order first regardless of content, so 1.9 sorts before 1.2.3.
            if (Count < other.Count)
            {
                return -1;
            }

            if (Count > other.Count)
            {
                return 1;
            }

            for (int i = 0; i < Count; i++)
            {
                // Equal-length paths order by their first differing element, with the sign of the
                // difference giving the result.
                int difference = this[i] - other[i];

                if (difference != 0)
                {
                    return Math.Sign(difference);
                }
            }

            return 0;
        }

        #endregion

        /// <summary>
        /// Returns the entity cast to INode when it is a plain node, and null for matrix nodes,
        /// parameters and functions, which Lookup and LookupWhile never descend into.
        /// </summary>
        private struct NodeOrNull : IEntityVisitor<Unit, INode>
        {
            private static readonly NodeOrNull s_instance;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static INode Get(IEntity entity)
            {
                if (entity == null)
                {
                    return null;
                }

                return entity.Accept(s_instance, Unit.Ignore);
            }

            INode IEntityVisitor<Unit, INode>.Visit(INode entity, Unit state)
            {
                return entity;
            }

            INode IEntityVisitor<Unit, INode>.Visit(IMatrixNode entity, Unit state)
            {
                return null;
            }

            INode IEntityVisitor<Unit, INode>.Visit(IParameter entity, Unit state)
            {
                return null;
            }

            INode IEntityVisitor<Unit, INode>.Visit(IFunction entity, Unit state)
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the path for each entity kind, from the root down to the entity itself.
        /// </summary>
        private struct Factory : IEntityVisitor<Unit, int[]>
        {
            private static readonly Factory s_instance;

            public static int[] Create(IEntity entity)
            {
                return entity.Accept(s_instance, Unit.Ignore);
            }

            int[] IEntityVisitor<Unit, int[]>.Visit(INode entity, Unit state)
            {
                // A node's own chain already ends with itself, so reversing it gives root-first
                // order.
                return GetPathInAscendingOrder(entity).Reverse().ToArray();
            }

            int[] IEntityVisitor<Unit, int[]>.Visit(IMatrixNode entity, Unit state)
            {
                IEnumerable<int> identifier = entity.Identifier.Number.ToEnumerable();

                // The other kinds walk their parent chain and append their own number, so a
                // parameter 5 under node 3 under root 1 gives 1.3.5. With no parent, only the
                // entity's own number remains.
                return GetPathInAscendingOrder(entity.Parent).Reverse().Concat(identifier).ToArray();
            }

            int[] IEntityVisitor<Unit, int[]>.Visit(IParameter entity, Unit state)
            {
                IEnumerable<int> identifier = entity.Identifier.Number.ToEnumerable();

                return GetPathInAscendingOrder(entity.Parent).Reverse().Concat(identifier).ToArray();
            }

            int[] IEntityVisitor<Unit, int[]>.Visit(IFunction entity, Unit state)
            {
                IEnumerable<int> identifier = entity.Identifier.Number.ToEnumerable();

                return GetPathInAscendingOrder(entity.Parent).Reverse().Concat(identifier).ToArray();
            }
        }
    }
}
