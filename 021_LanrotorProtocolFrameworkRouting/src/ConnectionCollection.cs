/*
 * Creates connections on first request and caches them by target index, then by source index, so
 * each source and target pair yields one shared instance. Connections lists only the connections
 * created so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
  internal sealed class ConnectionCollection<TConnection> where TConnection : Connection
  {
    #region Properties

    public IEnumerable<TConnection> Connections => _connections.Values.SelectMany(target => target.Values);

    #endregion

    public ConnectionCollection(Matrix matrix, Func<Matrix, int, int, TConnection> connectionFactory)
    {
      Contract.ArgumentNotNull(matrix, "matrix");
      Contract.ArgumentNotNull(connectionFactory, "connectionFactory");
      _connectionFactory = connectionFactory;
      _matrix = matrix;
    }

    public TConnection GetConnection<TSource, TTarget>(TSource source, TTarget target)
      where TSource : Signal where TTarget : Signal
    {
      Contract.ArgumentNotNull(source, "source");
      Contract.ArgumentNotNull(target, "target");
      return GetConnection(source.Index, target.Index);
    }

    /// <summary>
    /// Any pair of integers is accepted; no range check is made here.
    /// </summary>
    public TConnection GetConnection(int source, int target)
    {
      // Lookup goes target first. Asking for source 3 and target 5 finds or makes the inner
      // dictionary for 5, then the entry for 3, and calls the factory with (matrix, 3, 5) only the
      // first time.
      var sourceDictionary = GetSourceDictionary(target);
      TConnection sourceConnection;
      if (!sourceDictionary.TryGetValue(source, out sourceConnection))
      {
        sourceConnection = _connectionFactory(_matrix, source, target);
        sourceDictionary[source] = sourceConnection;
      }
      return sourceConnection;
    }

    /// <summary>
    /// An unseen target gets an empty inner dictionary that stays in place from then on.
    /// </summary>
    private Dictionary<int, TConnection> GetSourceDictionary(int target)
    {
      Dictionary<int, TConnection> sourceDictionary = null;
      if (!_connections.TryGetValue(target, out sourceDictionary))
      {
        sourceDictionary = new Dictionary<int, TConnection>();
        _connections[target] = sourceDictionary;
      }
      return sourceDictionary;
    }

    #region Members

    private readonly Func<Matrix, int, int, TConnection> _connectionFactory;
    private readonly Matrix _matrix;
    private readonly Dictionary<int, Dictionary<int, TConnection>> _connections = new Dictionary<int, Dictionary<int, TConnection>>();

    #endregion
  }
}
