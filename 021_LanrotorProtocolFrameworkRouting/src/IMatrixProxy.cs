/*
 * Read view of a matrix's connections, sources and targets under driver base types, with lookup by
 * index and the valid index sets. MatrixProxy implements it explicitly over its typed members.
 */
using System.Collections.Generic;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing
{
	public interface IMatrixProxy
	{
		IEnumerable<Drivers.Connection> Connections { get; }
		IEnumerable<Drivers.Source> Sources { get; }
		IEnumerable<Drivers.Target> Targets { get; }
		IEnumerable<int> SourceIndices { get; }
		IEnumerable<int> TargetIndices { get; }

		Drivers.Connection GetConnection(int source, int target);
		Drivers.Source GetSource(int index);
		Drivers.Target GetTarget(int index);
	}
}
