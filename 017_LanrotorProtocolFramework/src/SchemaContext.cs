/*
 * Gathers what a schema pass produces: nodes to query, dirty entities with their flags, function
 * invocation results and array container/element pairs. Internal Add methods feed four lists, and
 * all of them except AddArrayInstance first ask an optional filter callback, which defaults to
 * accepting everything. The public properties expose the lists themselves as read-only views, so
 * readers see items added later. Discard empties the lists so the context can be reused.
 */
namespace Lanrotor.Protocol.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using Common.Extensions;
    using Drivers;
    using CanBeNull = JetBrains.Annotations.CanBeNullAttribute;
    using ItemNotNull = JetBrains.Annotations.ItemNotNullAttribute;

    public sealed class SchemaContext
    {
        private readonly Func<SchemaEntity, Property, bool> _onAddDirtyEntity;
        private readonly Func<INode, bool> _onAddQueryableNode;
        private readonly Func<SchemaEntity, FunctionInvocationResultCache, FunctionInvocationResult[], bool> _onAddInvocationResults;
        [NotNull]
        private readonly List<INode> _nodes = new List<INode>();
        [NotNull]
        private readonly List<Tuple<SchemaEntity, Property>> _entities = new List<Tuple<SchemaEntity, Property>>();
        [NotNull]
        private readonly List<Tuple<SchemaEntity, FunctionInvocationResult[]>> _invocationResults = new List<Tuple<SchemaEntity, FunctionInvocationResult[]>>();
        [NotNull]
        private readonly List<Tuple<SchemaEntity, SchemaEntity>> _arrayInstances = new List<Tuple<SchemaEntity, SchemaEntity>>();

        public SchemaContext(
            [CanBeNull] Func<INode, bool> onAddQueryableNode = null,
            [CanBeNull] Func<SchemaEntity, Property, bool> onAddDirtyEntity = null,
            [CanBeNull] Func<SchemaEntity, FunctionInvocationResultCache, FunctionInvocationResult[], bool> onAddInvocationResults = null)
        {
            // A null callback becomes one that returns true, so the Add methods never test for
            // null.
            _onAddDirtyEntity = onAddDirtyEntity ?? ((_1, _2) => true);
            _onAddQueryableNode = onAddQueryableNode ?? (_1 => true);
            _onAddInvocationResults = onAddInvocationResults ?? ((_1, _2, _3) => true);
        }

        public bool IsComplete { get; internal set; }

        [NotNull, ItemNotNull]
        public IReadOnlyList<INode> QueryableNodes
        {
            get { return _nodes; }
        }

        [NotNull, ItemNotNull]
        public IReadOnlyList<Tuple<SchemaEntity, Property>> DirtyEntities
        {
            get { return _entities; }
        }

        [NotNull, ItemNotNull]
        public IReadOnlyList<Tuple<SchemaEntity, FunctionInvocationResult[]>> InvocationResults
        {
            get { return _invocationResults; }
        }

        [NotNull, ItemNotNull]
        public IReadOnlyCollection<Tuple<SchemaEntity, SchemaEntity>> ArrayInstances
        {
            get { return _arrayInstances; }
        }

        public void Discard()
        {
            // Only the collections are cleared; IsComplete and IsUpdatingPropertiesOnly keep their
            // values.
            _arrayInstances.Clear();
            _entities.Clear();
            _invocationResults.Clear();
            _nodes.Clear();
        }

        internal bool IsUpdatingPropertiesOnly { get; set; }

        internal void AddQueryableNode(INode nodeToQuery)
        {
            // An entry the filter rejects is dropped silently; duplicates are not checked, so
            // adding a node twice stores it twice.
            if (_onAddQueryableNode(nodeToQuery))
            {
                _nodes.Add(nodeToQuery);
            }
        }

        internal void AddDirtyEntity(SchemaEntity entity, Property flags)
        {
            if (_onAddDirtyEntity(entity, flags))
            {
                _entities.Add(Tuple.Create(entity, flags));
            }
        }

        internal void AddInvocationResults(SchemaEntity function, [NotNull] FunctionInvocationResultCache cache)
        {
            // Results are fetched once and turned into an array, and that same array goes to the
            // filter and into the stored tuple, so the filter sees exactly what is kept.
            var items = cache.GetResults(false).AsArray();
            if (_onAddInvocationResults(function, cache, items))
            {
                _invocationResults.Add(Tuple.Create(function, items));
            }
        }

        internal void AddArrayInstance([NotNull] SchemaEntity container, SchemaEntity element)
        {
            _arrayInstances.Add(Tuple.Create(container, element));
        }
    }
}
