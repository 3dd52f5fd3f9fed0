using System.Collections.Generic;
using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Types;
using Lanrotor.Protocol.Drivers;
using InvalidOperationException = System.InvalidOperationException;

namespace Lanrotor.Protocol.Framework.Immutable
{
	/// <summary>immutable IFunction-type node abstraction</summary>
	internal sealed class Function : Entity<IFunction>, IFunction
	{
		/// <summary>
		/// The argument and result descriptions are stored as arrays, so the snapshot is read
		/// without enumerating the source again.
		/// </summary>
		private readonly FunctionItem[] _arguments, _result;
		private readonly FunctionInvocationResultCache _cache;

		/// <summary>Initializes a new instance with the specified parent, source and required value.</summary>
		/// <param name="parent">The parent node. This value can not be <c>null</c>.</param>
		/// <param name="source">The source node to clone from. This value can not be <c>null</c> or immutable.</param>
		/// <param name="required">The required value.</param>
		internal Function(Node parent, IFunction source, Property required) : base(parent, source, required)
		{
			// All three values are read from the source while it is being cloned. The snapshot
			// keeps what the source held at that moment.
			_arguments = source.Arguments.AsArray();
			_result = source.Result.AsArray();
			// The snapshot keeps its own cache, returned by Clone, rather than the source's cache
			// object.
			_cache = source.ResultCache.Clone(false);
		}

		protected override TResult Accept<TState, TResult>(IEntityVisitor<TState, TResult> visitor, TState state) => visitor.Visit(this, state);

		INode IFunction.Parent => Parent;

		FunctionInvocationResultCache IFunction.ResultCache => _cache;

		IEnumerable<FunctionItem> IFunction.Arguments => _arguments;

		IEnumerable<FunctionItem> IFunction.Result => _result;

		/// <summary>
		/// A snapshot only describes a function and cannot start a call. This method always throws.
		/// </summary>
		void IFunction.RequestInvocation(IMessageQueue queue, int identifier, IEnumerable<Variant> arguments, InvocationContext context)
			=> throw new InvalidOperationException("RequestInvocation must not be called.");
	}
}
