/*
 * Rewrites requests for a summing view of the wrapped matrix: connects become Absolute operations
 * that carry only the first requested source, and each choice is marked pending on the adapter
 * target for the next commit's Accept. A disconnect is forwarded only when it names the source the
 * target currently holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing.Adapter 
{
	/// <summary>
	/// Sends requests to the wrapped matrix as Absolute operations on the first source given.
	/// </summary>
	public sealed class MatrixWithSummingMode : MatrixAdapter
	{
		public MatrixWithSummingMode(INode parent, Layer layer, Matrix wrappedMatrix, String description = default) : base(parent, layer, wrappedMatrix, MatrixDescription(wrappedMatrix.Properties, "Summing", description))
		{
		}

		protected sealed override void RequestConnect(IMessageQueue queue, IEnumerable<ConnectionOperation> connections, ConnectionOperationContext context, Matrix wrappedMatrix)
		{
			var operations = new List<ConnectionOperation>();

			foreach (var operation in connections)
			{
				var newSources = operation.Sources.AsArray();

				switch (operation.Type)
				{
					case ConnectionOperationType.Connect:
						if (newSources.Any())
						{
							var source = newSources[0];
							operations.Add(new ConnectionOperation(operation.Target, source, ConnectionOperationType.Absolute));
							GetTargetWithType(operation.Target).MarkPendingWith(source);
						}
						else
						{
							// An empty Connect is passed through unchanged, and the target is
							// marked pending disconnect.
							operations.Add(operation);
							GetTargetWithType(operation.Target).MarkPendingWithDisconnect();
						}
						break;
					// Absolute with an empty list is dropped rather than treated as a disconnect.
					case ConnectionOperationType.Absolute:
						if (newSources.Any())
						{
							operations.Add(new ConnectionOperation(operation.Target, newSources[0], ConnectionOperationType.Absolute));
							GetTargetWithType(operation.Target).MarkPendingWith(newSources[0]);
						}
						break;
					// Only the first listed source is compared, and it is compared with the source
					// last accepted from a commit, not with a pending one. For example, a target
					// holding 5 sends Connect with an empty list for Disconnect [5] and sends
					// nothing for Disconnect [6].
					case ConnectionOperationType.Disconnect:
						if (newSources.Any())
						{
							var connected = GetTargetWithType(operation.Target).Source;
							var toDisconnect = newSources[0];
							if (connected == toDisconnect)
							{
								operations.Add(new ConnectionOperation(operation.Target, Enumerable.Empty<int>(), ConnectionOperationType.Connect));
								GetTargetWithType(operation.Target).MarkPendingWithDisconnect();
							}
						}
						break;
				}
			}

			if (operations.Any())
			{
				wrappedMatrix.RequestConnect(queue, operations, context);
			}
		}
	}
}
