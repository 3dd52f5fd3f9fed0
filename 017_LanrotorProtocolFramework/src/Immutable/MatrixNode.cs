using Lanrotor.Common;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Immutable
{
	/// <summary>immutable IMatrixNode-type node abstraction</summary>
	internal sealed class MatrixNode : Entity<IMatrixNode>, IMatrixNode
	{
		/// <summary>
		/// Matrix snapshot built once at construction and never replaced.
		/// </summary>
		private readonly Matrix _matrix;

		/// <summary>Initializes a new instance with the specified parent, source and required value.</summary>
		/// <param name="parent">The parent node. This value can not be <c>null</c>.</param>
		/// <param name="source">The source node to clone from. This value can not be <c>null</c> or immutable.</param>
		/// <param name="required">The required value.</param>
		internal MatrixNode(Node parent, IMatrixNode source, Property required = default(Property))
			: base(parent, source, required)
		{
			// The new Matrix gets the snapshot's parent, the source matrix, the dirty state the
			// source matrix reports at construction time, and the required value.
			_matrix = new Matrix(
				parent,
				source.Matrix,
				source.Matrix.GetDirtyState(false),
				required);
		}

		protected override TResult Accept<TState, TResult>(IEntityVisitor<TState, TResult> visitor, TState state) => visitor.Visit(this, state);

		INode IMatrixNode.Parent => Parent;

		Drivers.Matrix IMatrixNode.Matrix => _matrix;
	}
}
