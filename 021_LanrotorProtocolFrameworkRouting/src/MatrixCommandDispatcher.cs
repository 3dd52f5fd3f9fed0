/*
 * Adapts a delegate to IMatrixCommandDispatcher: RequestConnect passes its queue, operations,
 * properties and context unchanged to the delegate given at construction.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
  public sealed class MatrixCommandDispatcher : IMatrixCommandDispatcher
  {
    public MatrixCommandDispatcher(
      Action<IMessageQueue,
      IEnumerable<ConnectionOperation>,
      MatrixProperties,
      ConnectionOperationContext> requestConnect)
    {
      // Checking here means RequestConnect never has to test the delegate for null.
      Contract.ArgumentNotNull(requestConnect, "requestConnect");
      _requestConnect = requestConnect;
    }

    #region IMatrixCommandDispatcher

    void IMatrixCommandDispatcher.RequestConnect(IMessageQueue queue,
      IEnumerable<ConnectionOperation> connections,
      MatrixProperties properties,
      ConnectionOperationContext context)
    {
      // Any exception the delegate throws reaches the caller of RequestConnect.
      _requestConnect(queue, connections, properties, context);
    }

    #endregion

    #region Members

    private readonly Action<IMessageQueue, IEnumerable<ConnectionOperation>, MatrixProperties, ConnectionOperationContext> _requestConnect;

    #endregion
  }
}
