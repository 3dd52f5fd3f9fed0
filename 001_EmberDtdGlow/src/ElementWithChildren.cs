/*
 * A tree element that keeps its own child list and parent link and derives its numeric path from
 * them. An element is either qualified, created with its full path, or numbered, taking its path
 * from the parent's path plus its own number. The path is cached and rebuilt lazily after it is
 * cleared. Reparent and the Path setter keep child lists in step by removing the element from the
 * old parent's list. EncodeChildren writes all children, commands included, as one
 * ElementCollection.
 */
using System;
using System.Collections.Generic;
using Ember.Ber;

namespace Ember.Dtd.Glow {
    public abstract class ElementWithChildren : Element {
        private readonly List<Element> _children = new List<Element>();

        private ElementWithChildren _parent;

        private int    _number;
        private int[] _path;

        protected ElementWithChildren(int[] path) {
            if (path == null) throw new ArgumentNullException("path");

            this.Path = path;
            IsQualified = true;
        }

        protected ElementWithChildren(ElementWithChildren parent, int number)
            : this(parent, false) {
            Number = number;
        }

        protected ElementWithChildren(ElementWithChildren parent, bool isQualified) {
            if (_parent != null)
                _parent._children.Remove(this);

            _parent = parent;
            _path = null;

            if (_parent != null)
                _parent._children.Add(this);

            IsQualified = isQualified;
        }

        public int[] Path {
            get {
                // The path is built on first use: a parent path of {1, 2} with number 5 gives {1,
                // 2, 5}, and with no parent the path is just {number}.
                if (_path == null) {
                    if (_parent == null)
                        _path = new[] { _number };
                    else {
                        _path = new int[1 + _parent.Path.Length];
                        _path[_parent.Path.Length] = _number;
                        Array.Copy(_parent.Path, _path, _parent.Path.Length);
                    }
                }
                return _path;
            }
            // Setting a full path detaches the element from its parent and takes the last entry as
            // its number; an empty array throws IndexOutOfRangeException.
            internal set {
                if (_parent != null)
                    _parent._children.Remove(this);

                _parent = null;
                _path = value;
                _number = _path[_path.Length - 1];
            }
        }

        public int Number {
            get { return _number; }
            // Clearing the cache makes the next Path read rebuild it from the new number.
            internal set {
                _number = value;
                _path = null;
            }
        }

        public IReadOnlyCollection<Element> Children {
            get { return _children; }
        }

        protected void EncodeChildren(Encoder output, Tag outerTag) {
            // With no children nothing is written, not even an empty container.
            if (_children.Count == 0) return;
            output.WriteEnterContainer(outerTag, Tags.Type.ElementCollection);
            foreach (var child in _children)
                ((IEncodable)child).Encode(output, Tags.CollectionItem);
            output.WriteLeaveContainer();
        }

        internal bool IsQualified { get; private set; }
        
        /// <summary>
        /// Commands are appended directly, since they have no parent link of their own to update.
        /// </summary>
        internal void Insert(Command command) {
            _children.Add(command);
        }

        internal static void ReparentAll<T>(
            T                                     parent,
            Func<T, IEnumerable<Element>> children) where T : ElementWithChildren {
            if (children == null) return;

            ReparentAll(parent, children(parent));
        }

        internal static void ReparentAll(
            ElementWithChildren           parent,
            IEnumerable<Element> children) {
            if (children == null) return;

            foreach (var child in children)
                child.Reparent(parent);
        }

        internal sealed override void Reparent(ElementWithChildren parent) {
            if (_parent != null) _parent._children.Remove(this);

            _parent = parent;

            if (_parent != null) {
                _parent._children.Add(this);
                _path = null;
            }
        }
    }
}
