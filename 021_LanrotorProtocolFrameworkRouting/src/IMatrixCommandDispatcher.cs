/*
 * Contract for sending connection operations onto a message queue for a matrix described by its
 * properties.
 */
using System.Collections.Generic;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
	public interface IMatrixCommandDispatcher
	{
		void RequestConnect(IMessageQueue queue, IEnumerable<ConnectionOperation> connections, MatrixProperties properties, ConnectionOperationContext context);
	}
}
