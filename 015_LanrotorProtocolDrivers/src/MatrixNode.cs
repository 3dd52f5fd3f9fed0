/*
 * A generic wrapper that exposes a typed Matrix as an IMatrixNode entity. Every entity member
 * except the identifier forwards to the wrapped matrix. The identifier is the one given at
 * construction, or the matrix's own identifier when none was given.
 */
namespace Lanrotor.Protocol.Drivers
{
    using Lanrotor.Common.Threading;
    using Lanrotor.Common.Validation;

    public sealed class MatrixNode<T> : IMatrixNode
		where T : Matrix
    {
        public MatrixNode(T matrix)
        {
            Contract.ArgumentNotNull(matrix, nameof(matrix));
            this.Matrix = matrix;
            _identifier = Identifier.Invalid;
        }

        public MatrixNode(Identifier identifer, T matrix)
        {
            Contract.ArgumentNotNull(matrix, nameof(matrix));
            // An explicit identifier must not be Identifier.Invalid, because Invalid is the value
            // that makes the node fall back to the matrix identifier.
            Contract.Argument(identifer != Identifier.Invalid, nameof(identifer));
            this.Matrix = matrix;
            _identifier = identifer;
        }

        public T Matrix
        {
            get;
        }

        /// <summary>
        /// Casting to INode gives access to the matrix's explicitly implemented interface members.
        /// </summary>
        private INode This => this.Matrix;

        INode IMatrixNode.Parent => this.This.Parent;

        Matrix IMatrixNode.Matrix => this.Matrix;

		Identifier IEntity.Identifier => _identifier != Identifier.Invalid ? _identifier : this.This.Identifier;

		Property IEntity.DirtyFlags => this.This.DirtyFlags;

        bool IEntity.IsMutable => this.This.IsMutable;

        bool IEntity.IsDirty { get => this.This.IsDirty; set => this.This.IsDirty = value; }

        void IEntity.Visit(IEntityPropertyVisitor node, Property required)
        {
            this.This.Visit(node, required);
        }

        TResult IEntity.Accept<TState, TResult>(IEntityVisitor<TState, TResult> visitor, TState state)
        {
            // Visitors receive this wrapper, not the matrix.
            return visitor.Visit(this, state);
        }

		private readonly Identifier _identifier;
	}
}
