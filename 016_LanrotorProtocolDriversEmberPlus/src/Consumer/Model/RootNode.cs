/*
 * Holds the top of the consumer's copy of the provider tree and routes each incoming Glow message
 * into it. The root is itself a visitor over Glow elements: element collections and children are
 * walked recursively, and each node, parameter, function or matrix goes to a handler. The handler
 * updates an existing entity found by its path, creates a top-level entity when the path has a
 * single number, or hands the element to the parent node resolved from the rest of the path.
 * Matrices are also registered in an ordered tree keyed by path, so that parameters arriving under
 * a matrix path go to that matrix. Stream entries are matched to parameters through their stream
 * identifiers, and invocation results are matched to functions through the shared invocation
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ember.Dtd.Glow;
using Lanrotor.Common;
using Lanrotor.Common.Collections;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;
using Lanrotor.Protocol.Framework;
using Lanrotor.Protocol.Framework.Gadgets;
using Lanrotor.Protocol.Framework.Gadgets.Model;
using Lanrotor.Protocol.Framework.Routing;
using PFX = Lanrotor.Protocol.Framework.Gadgets;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
{
    internal sealed class RootNode : PFX.Model.RootNode<EmBerMessage, EntityAcceptContext>, IElementVisitor<IMessageQueue, Unit>
    {
        /// <summary>
        /// These four maps hold only top-level entities, keyed by the single number of their path.
        /// Deeper entities live under their parent nodes.
        /// </summary>
        private readonly Dictionary<Int32, Node> _nodes = new Dictionary<Int32, Node>();
        private readonly Dictionary<Int32, Function> _functions = new Dictionary<Int32, Function>();
        private readonly Dictionary<Int32, Parameter> _parameters = new Dictionary<Int32, Parameter>();
        private readonly Dictionary<Int32, Matrix> _matrices = new Dictionary<Int32, Matrix>();
        /// <summary>
        /// Matrices register themselves here by path, either directly or through their parent node,
        /// and TryGetReferencedMatrix looks them up by the path of an incoming element.
        /// </summary>
        private readonly OrderedTree<Int32, Matrix> _matrixCache = new OrderedTree<Int32, Matrix>();
        private readonly PFX.InvocationCache<Function> _invocationCache;

        public RootNode(SubscriptionManager manager, PFX.InvocationCache<Function> invocationCache)
            : base("Root", manager)
        {
            _invocationCache = invocationCache;
        }

        /// <summary>
        /// Only nodes get an explicit Discard call. The other entities are simply dropped when the
        /// maps, the matrix tree and the invocation cache are cleared.
        /// </summary>
        public void Discard()
        {
            foreach (var node in _nodes.Values)
            {
                node.Discard();
            }

            _nodes.Clear();
            _matrices.Clear();
            _functions.Clear();
            _parameters.Clear();
            _matrixCache.Clear();
            _invocationCache.Discard();
        }

        protected override IEnumerable<IEntity> Children
        {
            // Children are listed in this order: nodes, then parameters, functions and matrices.
            get { return Zip(_nodes.Values, _parameters.Values, _functions.Values, _matrices.Values); }
        }

        protected override void AcceptOverride(EmBerMessage state, IMessageQueue queue, EntityAcceptContext context)
        {
            // A message with no root element leaves the tree untouched.
            if (state.Root == null)
            {
                return;
            }

            state.Root.Accept(this, queue);
        }

        /// <summary>
        /// The root has no properties of its own to report.
        /// </summary>
        protected override void Visit(IEntityPropertyVisitor node, Property required)
        {
            // nop
        }

        protected override void RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
        {
            // The GetDirectory command is built without a path, so it asks for the top level.
            queue.Enqueue(new GetDirectory(Property.All));
        }

        /// <summary>
        /// The first length numbers of path name the entity. A length of 0 fails. A length of 1 is
        /// looked up in the top-level map. Otherwise the parent is resolved from the first length -
        /// 1 numbers and get asks it for the last number. Example: for {1, 4, 2} with length 3,
        /// top-level node 1, then its child node 4, then get(node, 2).
        /// </summary>
        private Boolean TryGet<T>(Int32[] path, Int32 length, Dictionary<Int32, T> map, Func<Node, Int32, T> get, out T result)
        	where T : class
        {
            if (length == 0)
            {
                result = null;
                return false;
            }

            if (length == 1)
            {
                return map.TryGetValue(path[0], out result);
            }

            Node node;
            if (!TryGetNode(path, length - 1, out node))
            {
                result = null;
                return false;
            }

            result = get(node, path[length - 1]);
            return result != null;
        }

        /// <summary>
        /// Starts from a top-level node and descends one child node per number up to length. It
        /// fails as soon as a number has no matching node, so every node on the path must already
        /// be known.
        /// </summary>
        private Boolean TryGetNode(Int32[] path, Int32 length, out Node node)
        {
            if (length == 0 || !_nodes.TryGetValue(path[0], out node))
            {
                node = null;
                return false;
            }

            for (var i = 1; i < length; i++)
            {
                node = node.GetNodeOrDefault(path[i]);
                if (node == null)
                {
                    return false;
                }
            }

            return true;
        }

        private Boolean TryGetFunction(Int32[] path, Int32 length, out Function function)
        {
            return TryGet(path, length, _functions, (n, i) => n.GetFunctionOrDefault(i), out function);
        }

        private Boolean TryGetParameter(Int32[] path, Int32 length, out Parameter parameter)
        {
            return TryGet(path, length, _parameters, (n, i) => n.GetParameterOrDefault(i), out parameter);
        }

        private Boolean TryGetReferencedMatrix(Int32[] path, out Matrix matrix)
        {
            Int32 offset;
            // The offset reported by the tree is not used; only whether a matrix was found
            // matters.
            _matrixCache.Get(path, out offset, out matrix);
            return matrix != null;
        }

        /// <summary>
        /// If the parent node of a deeper path is not known yet, the matrix is dropped without
        /// notice. The same holds in the other three handlers.
        /// </summary>
        private void HandleMatrix(Ember.Dtd.Glow.Matrix glow, IMessageQueue queue)
        {
            Matrix matrix = null;
            var path = glow.Path;
            if (path == null)
            {
                return;
            }

            if (TryGetReferencedMatrix(glow.Path, out matrix))
            {
                matrix.Accept(queue, glow, MatrixAcceptContext.Default);
                return;
            }

            if (path.Length == 1)
            {
                _matrices[path[0]] = new Matrix(this, glow, SubscriptionManager);
                // Registering puts the new matrix in the path tree, so that later parameters under
                // its path reach it through TryGetReferencedMatrix.
                _matrices[path[0]].Register(_matrixCache);
                _matrices[path[0]].Accept(queue, glow, MatrixAcceptContext.Default);
                // Setting IsDirty flags that the root's set of children has changed.
                IsDirty = true;
                return;
            }

            if (TryGetNode(path, path.Length - 1, out Node node))
            {
                // The parent node also receives the matrix tree, so that it can register any
                // matrix it creates there.
                node.Register(glow, queue, _matrixCache);
            }
        }

        private void HandleNode(Ember.Dtd.Glow.Node glow, IMessageQueue queue)
        {
            Node node = null;
            var path = glow.Path;
            if (path == null)
            {
                return;
            }

            // An existing node is found by its full path and updated in place.
            if (TryGetNode(path, path.Length, out node))
            {
                node.Accept(glow, queue, EntityAcceptContext.Default);
                return;
            }

            if (path.Length == 1)
            {
                _nodes[path[0]] = new Node(this, glow, SubscriptionManager);
                _nodes[path[0]].Accept(glow, queue, EntityAcceptContext.Default);
                IsDirty = true;
                return;
            }

            if (TryGetNode(path, path.Length - 1, out node))
            {
                node.Register(glow, queue);
            }
        }

        private void HandleParameter(Ember.Dtd.Glow.Parameter glow, IMessageQueue queue)
        {
            Parameter parameter = null;
            var path = glow.Path;
            if (path == null)
            {
                return;
            }

            // A known parameter found by its full path is updated in place.
            if (TryGetParameter(path, path.Length, out parameter))
            {
                parameter.Accept(glow, queue, EntityAcceptContext.Default);
                return;
            }

            if (path.Length == 1)
            {
                _parameters[path[0]] = new Parameter(this, glow, SubscriptionManager);
                _parameters[path[0]].Accept(glow, queue, EntityAcceptContext.Default);
                IsDirty = true;
                return;
            }

            if (TryGetNode(path, path.Length - 1, out Node node))
            {
                node.Register(glow, queue);
            }
        }

        private void HandleFunction(Ember.Dtd.Glow.Function glow, IMessageQueue queue)
        {
            Function function = null;
            var path = glow.Path;
            if (path == null)
            {
                return;
            }

            // A function that already exists is left as it is, so later content for a known
            // function is ignored.
            if (TryGetFunction(path, path.Length, out function))
            {
                return;
            }

            if (path.Length == 1)
            {
                // Unlike the other handlers, a new function is created without an Accept call. The
                // function gets the invocation cache so that results can be routed back to it.
                _functions[path[0]] = new Function(this, glow, _invocationCache);
                IsDirty = true;
                return;
            }

            if (TryGetNode(path, path.Length - 1, out Node node))
            {
                node.Register(glow, queue, _invocationCache);
            }
        }

        /// <summary>
        /// A null collection is skipped. Every element is visited recursively with this same
        /// visitor and queue.
        /// </summary>
        private void IterateAndVisit(IEnumerable<Element> elements, IMessageQueue queue)
        {
            if (elements == null)
            {
                return;
            }

            elements.ForEach(element => element.Accept(this, queue));
        }

        /// <summary>
        /// Despite its name, this joins the four sequences end to end rather than pairing them.
        /// </summary>
        private static IEnumerable<IEntity> Zip(IEnumerable<IEntity> a, IEnumerable<IEntity> b, IEnumerable<IEntity> c, IEnumerable<IEntity> d)
        {
            return a.Concat(b).Concat(c).Concat(d);
        }

        /// <summary>
        /// Each stream value is applied as the value of the parameters announced with its stream
        /// identifier.
        /// </summary>
        Unit IElementVisitor<IMessageQueue, Unit>.Visit(StreamCollection entity, IMessageQueue state)
        {
            if (entity.Entries == null)
            {
                return Unit.Ignore;
            }

            // The parameters are gathered once per collection by walking the whole tree. Each
            // entry then updates every parameter whose stream identifier equals its own. Example:
            // an entry with identifier 7 updates every parameter announced with stream identifier
            // 7, and an entry with no match is ignored.
            var parameters = ParametersOf(this).Where(parameter => parameter.StreamIdentifier.HasValue).ToArray();
            foreach (var entry in entity.Entries)
            {
                foreach (var parameter in parameters.Where(parameter => parameter.StreamIdentifier == entry.Identifier))
                {
                    // A Glow parameter is built with the parameter's path and the entry's value,
                    // so the value goes through the normal update path and marks the Value
                    // property dirty.
                    parameter.Accept(new Ember.Dtd.Glow.Parameter(parameter.Path) { Value = entry.Value }, state, EntityAcceptContext.Default);
                }
            }

            return Unit.Ignore;
        }

        private static IEnumerable<Parameter> ParametersOf(INode node)
        {
            // Recurses through the children: a Parameter is taken, any other INode is searched
            // further, and anything else is skipped.
            return node.Children.SelectMany(child => child is Parameter ? new[] { (Parameter)child } : child is INode ? ParametersOf((INode)child) : Enumerable.Empty<Parameter>());
        }

        Unit IElementVisitor<IMessageQueue, Unit>.Visit(Ember.Dtd.Glow.Parameter entity, IMessageQueue state)
        {
            Matrix matrix;
            // A parameter whose path hits a registered matrix goes to that matrix, and its
            // children are not visited in that case.
            if (TryGetReferencedMatrix(entity.Path, out matrix))
            {
                matrix.Accept(state, entity, MatrixAcceptContext.Default);
            } else {
                this.HandleParameter(entity, state);
                this.IterateAndVisit(entity.Children, state);
            }

            return Unit.Ignore;
        }

        Unit IElementVisitor<IMessageQueue, Unit>.Visit(Ember.Dtd.Glow.Matrix entity, IMessageQueue state)
        {
            this.HandleMatrix(entity, state);
            this.IterateAndVisit(entity.Children, state);
            return Unit.Ignore;
        }

        Unit IElementVisitor<IMessageQueue, Unit>.Visit(Command entity, IMessageQueue state)
        {
            return Unit.Ignore;
        }

        Unit IElementVisitor<IMessageQueue, Unit>.Visit(Ember.Dtd.Glow.Function entity, IMessageQueue state)
        {
            this.HandleFunction(entity, state);
            this.IterateAndVisit(entity.Children, state);
            return Unit.Ignore;
        }

        Unit IElementVisitor<IMessageQueue, Unit>.Visit(Ember.Dtd.Glow.Node entity, IMessageQueue state)
        {
            // A node is handled only when it has content or no children. A content-less node that
            // only carries children is not handled itself, but its children are always visited.
            if (entity.HasContent || entity.Children == null)
            {
                this.HandleNode(entity, state);
            }

            this.IterateAndVisit(entity.Children, state);
            return Unit.Ignore;
        }

        Unit IElementVisitor<IMessageQueue, Unit>.Visit(Template entity, IMessageQueue state)
        {
            return Unit.Ignore;
        }

        Unit IElementVisitor<IMessageQueue, Unit>.Visit(InvocationResult entity, IMessageQueue state)
        {
            Function function;
            // A result without an identifier is looked up as -1. A result with no pending
            // invocation is ignored.
            if (_invocationCache.TryDequeue((Int32)(entity.Identifier ?? -1), out function))
            {
                function.Accept(entity);
            }

            return Unit.Ignore;
        }

        Unit IElementVisitor<IMessageQueue, Unit>.Visit(ElementCollection element, IMessageQueue state)
        {
            this.IterateAndVisit(element.Elements, state);
            return Unit.Ignore;
        }
    }
}
