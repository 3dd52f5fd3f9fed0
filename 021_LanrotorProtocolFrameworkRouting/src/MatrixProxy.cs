/*
 * Gives a matrix typed, lazily filled collections of its sources and targets plus a connection
 * collection, all built from caller-supplied factories. One constructor sizes linear collections
 * by count, or uses RandomSignalCollection when forced non-linear. The other constructor fixes the
 * valid indices up front. Typed lookups go straight to the collections, and the IMatrixProxy
 * members return the same objects under driver base types.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
    public sealed class MatrixProxy<TSource, TTarget, TConnection> : IMatrixProxy where TSource : Source where TTarget : Target where TConnection : Connection
    {
        private readonly ConnectionCollection<TConnection> _connections;
        private readonly SignalCollection<TSource> _sources;
        private readonly SignalCollection<TTarget> _targets;

        /// <summary>
        /// sourceCount and targetCount are used only when forceNonLinear is false; the random
        /// collections take no index bound.
        /// </summary>
        internal MatrixProxy(Matrix matrix, int sourceCount, int targetCount, bool forceNonLinear, Func<Matrix, int, TSource> sourceFactory, Func<Matrix, int, TTarget> targetFactory, Func<Matrix, int, int, TConnection> connectionFactory)
        {
            if (forceNonLinear)
            {
                // Each factory is wrapped in a lambda that passes the collection's matrix and the
                // index through unchanged.
                _targets = new RandomSignalCollection<TTarget>(matrix, (this_, index) => targetFactory(this_, index));
                _sources = new RandomSignalCollection<TSource>(matrix, (this_, index) => sourceFactory(this_, index));
            }
            else
            {
                _targets = new LinearSignalCollection<TTarget>(matrix, targetCount, (this_, index) => targetFactory(this_, index));
                _sources = new LinearSignalCollection<TSource>(matrix, sourceCount, (this_, index) => sourceFactory(this_, index));
            }

            // Connections share the same matrix and are built by connectionFactory from a source
            // index and a target index.
            _connections = new ConnectionCollection<TConnection>(matrix, connectionFactory);
        }

        /// <summary>
        /// The given indices define which sources and targets exist, and lookups of any other index
        /// return null.
        /// </summary>
        internal MatrixProxy(Matrix matrix, IEnumerable<int> sourceIndices, IEnumerable<int> targetIndices, Func<Matrix, int, TSource> sourceFactory, Func<Matrix, int, TTarget> targetFactory, Func<Matrix, int, int, TConnection> connectionFactory)
        {
            _targets = new NonLinearSignalCollection<TTarget>(matrix, targetIndices, (this_, index) => targetFactory(this_, index));
            _sources = new NonLinearSignalCollection<TSource>(matrix, sourceIndices, (this_, index) => sourceFactory(this_, index));
            _connections = new ConnectionCollection<TConnection>(matrix, connectionFactory);
        }

        public IEnumerable<TConnection> Connections => _connections.Connections;

        public IEnumerable<TSource> Sources => _sources;

        public IEnumerable<TTarget> Targets => _targets;

        public TConnection GetConnection(int source, int target)
        {
            return _connections.GetConnection(source, target);
        }

        public TSource GetSource(int index)
        {
            // Linear and non-linear collections return null for an index they do not cover.
            return _sources[index];
        }

        public TTarget GetTarget(int index)
        {
            return _targets[index];
        }

        /// <summary>
        /// Hands a new index set to the source collection; the effect depends on the collection
        /// kind.
        /// </summary>
        public void AssumeSourceIndices(IEnumerable<int> indices)
        {
            _sources.AssumeIndices(indices);
        }

        public void AssumeTargetIndices(IEnumerable<int> indices)
        {
            _targets.AssumeIndices(indices);
        }

        #region IMatrixProxy

        IEnumerable<Drivers.Connection> IMatrixProxy.Connections => Connections;

        IEnumerable<Drivers.Source> IMatrixProxy.Sources => Sources;

        IEnumerable<Drivers.Target> IMatrixProxy.Targets => Targets;

        /// <summary>
        /// For linear and non-linear collections these are the valid indices, including signals
        /// that have not been created yet.
        /// </summary>
        IEnumerable<int> IMatrixProxy.SourceIndices => _sources.Indices;

        IEnumerable<int> IMatrixProxy.TargetIndices => _targets.Indices;

        Drivers.Connection IMatrixProxy.GetConnection(int source, int target)
        {
            return GetConnection(source, target);
        }

        Drivers.Source IMatrixProxy.GetSource(int index)
        {
            return GetSource(index);
        }

        Drivers.Target IMatrixProxy.GetTarget(int index)
        {
            return GetTarget(index);
        }

        #endregion
    }
}
