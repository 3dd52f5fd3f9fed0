/*
 * Builds a read-only copy of a connection with the given parent, keeping source and target and
 * copying only dirty parameters, each with the required flags OR-ed into its own dirty flags. Its
 * dirty state always reads true, and setting it throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers;
using InvalidOperationException = System.InvalidOperationException;

namespace Lanrotor.Protocol.Framework.Immutable
{
	/// <summary>Immutable IConnection-type node abstraction without parent but with parameters.</summary>
	/// <seealso cref="Drivers.Connection"/>
	internal sealed class Connection : Drivers.Connection
	{
		public static Connection Create(Drivers.Connection connection, INode parent, Property required)
		{
			var source = connection.Source;
			var target = connection.Target;

			// A factory is passed because each Parameter takes the new connection, which exists
			// only once the constructor runs.
			var parameters = new Func<Drivers.Connection, IParameter[]>(
				@this =>
					connection.Parameters
						.Where(parameter => parameter.IsDirty)
						.Select(parameter => new Parameter(@this, parameter, parameter.DirtyFlags | required))
						.ToArray());

			return new Connection(parent, source, target, parameters);
		}

		public override bool IsMutable => false;
		public override IEnumerable<IParameter> Parameters { get; }
		protected override INode Parent { get; }
		protected override bool OnGetDirtyState() => true;
		protected override void OnSetDirtyState(bool state) => throw new InvalidOperationException("IsDirty must not be modified.");

		private Connection(INode parent, int source, int target, Func<Drivers.Connection, IParameter[]> parameterFactory)
			: base(source, target)
		{
			// This runs before Parent is assigned, so while the factory runs, Parent is still
			// null.
			Parameters = parameterFactory(this);
			this.Parent = parent;
		}
	}
}
