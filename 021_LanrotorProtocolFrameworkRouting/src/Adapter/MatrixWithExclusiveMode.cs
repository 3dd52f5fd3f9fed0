/*
 * Forwards requests as exclusive Connect operations in which each target receives at most its
 * first requested source, and records that choice on the adapter target as pending so that the
 * next commit's Accept picks it. Disconnects and empty requests become Connect operations with an
 * empty source list. Nothing is sent when no operation was produced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Routing.Adapter 
{
	public sealed class MatrixWithExclusiveMode : MatrixAdapter
	{
		public MatrixWithExclusiveMode(INode parent, Layer layer, Matrix wrappedMatrix, String description = default) : base(parent, layer, wrappedMatrix, MatrixDescription(wrappedMatrix.Properties, "Exclusive", description))
		{
		}

		/// <summary>
		/// Operation types other than Connect, Absolute and Disconnect fall through the switch and
		/// are dropped. For example, Absolute for target 2 with sources [4, 7] is sent as
		/// Connect(2, 4), and target 2 is marked pending with 4.
		/// </summary>
		protected sealed override void RequestConnect(IMessageQueue queue, IEnumerable<ConnectionOperation> connections, ConnectionOperationContext context, Matrix wrappedMatrix)
		{
			var operations = new List<ConnectionOperation>();

			foreach (var operation in connections)
			{
				switch (operation.Type)
				{
					case ConnectionOperationType.Connect:
					case ConnectionOperationType.Absolute:
						var newSources = operation.Sources.AsArray();
						if (newSources.Any())
						{
							var source = newSources[0];
							operations.Add(new ConnectionOperation(operation.Target, source, ConnectionOperationType.Connect));
							GetTargetWithType(operation.Target).MarkPendingWith(source);
						}
						else
						{
							operations.Add(new ConnectionOperation(operation.Target, Enumerable.Empty<int>(), ConnectionOperationType.Connect));
							GetTargetWithType(operation.Target).MarkPendingWithDisconnect();
						}
						break;
					case ConnectionOperationType.Disconnect:
						GetTargetWithType(operation.Target).MarkPendingWithDisconnect();
						operations.Add(new ConnectionOperation(operation.Target, Enumerable.Empty<int>(), ConnectionOperationType.Connect));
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
