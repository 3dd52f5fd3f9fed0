/*
 * Exposes a callable function node whose argument list, result list and behaviour all come from a
 * FunctionDescriptor. When an invocation arrives, the node runs the descriptor's invocator and
 * records a FunctionInvocationResult tagged with the request identifier. The result is marked
 * successful with the returned values, or failed with the caught exception. The static
 * FunctionInvocator factory adapts plain delegates into IFunctionInvocator, and its void form
 * always yields an empty result sequence.
 */
#region Using Directives
using System;
using System.Linq;

using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Logging;
using Lanrotor.Common.Types;
using Lanrotor.Common.Validation;

using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Framework;
using System.Collections.Generic;
#endregion

namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    public sealed class Function : Drivers.Function
    {
        #region Private Fields
        private readonly INode _parent;
        private readonly ILogWriter _logger;
        private readonly Identifier _identifier;
        private readonly FunctionDescriptor _descriptor;
        #endregion

        #region Constructor
        /// <summary>
        /// Parent, descriptor and logger must be non-null. The identifier is stored as given.
        /// </summary>
        public Function(INode parent, Identifier identifier, FunctionDescriptor descriptor, ILogWriter logger)
            : base(parent, identifier, false, null)
        {
            Contract.ArgumentNotNull(parent, "parent");
            Contract.ArgumentNotNull(descriptor, "descriptor");
            Contract.ArgumentNotNull(logger, "logger");

            _parent = parent;
            _logger = logger;
            _identifier = identifier;
            _descriptor = descriptor;
        }
        #endregion

        #region INode

        /// <summary>
        /// Both lists are read straight from the descriptor on each access.
        /// </summary>
        public override IEnumerable<FunctionItem> Arguments { get { return _descriptor.Arguments; } }
        public override IEnumerable<FunctionItem> Result { get { return _descriptor.Result; } }

        #endregion

        #region Protected Methods
        /// <summary>
        /// Any exception from the invocator is caught here, including one from a delegate wrapped
        /// through FunctionInvocator. It becomes a failed result with no values, so a failing
        /// handler does not escape this method.
        /// </summary>
        protected override void RequestInvocation(IMessageQueue queue, int identifier, IEnumerable<Variant> arguments, InvocationContext context)
        {
            try
            {
                var result = _descriptor.Invocator.Invoke(arguments, context);

                // The incoming identifier is reused in the result on both the success and failure
                // paths.
                InsertInvocationResult(new FunctionInvocationResult(identifier, true, result, null));
            }
            catch (Exception ex)
            {
                InsertInvocationResult(new FunctionInvocationResult(identifier, false, Enumerable.Empty<Variant>(), ex));
            }
        }
        #endregion
    }

    /// <summary>
    ///     Describes a function invocatior including the result parameters.
    /// </summary>
    /// <remarks>
    ///     This is an immutable object.
    /// </remarks>
    public sealed class FunctionDescriptor
    {
        /// <summary>
        /// All three arguments are required. The two item sequences are converted with AsArray once
        /// here and exposed through get-only properties.
        /// </summary>
        public FunctionDescriptor(IFunctionInvocator invocator, IEnumerable<Drivers.FunctionItem> arguments, IEnumerable<Drivers.FunctionItem> result)
        {
            Contract.ArgumentNotNull(invocator, "invocator");
            Contract.ArgumentNotNull(arguments, "arguments");
            Contract.ArgumentNotNull(result, "result");

            Invocator = invocator;
            Arguments = arguments.AsArray();
            Result = result.AsArray();
        }

        public IFunctionInvocator Invocator { get; }
        public IEnumerable<Drivers.FunctionItem> Arguments { get; }
        public IEnumerable<Drivers.FunctionItem> Result { get; }
    }

    /// <summary>
    ///     Provides some functions to create function invocator objects.
    /// </summary>
    public static class FunctionInvocator
    {
        #region Factory Methods
        /// <summary>
        ///     Creates a <see cref="IFunctionInvocator"/> which does not return any value.
        /// </summary>
        /// <param name="invoke">The function invocation callback.</param>
        /// <returns>A callback invocator.</returns>
        public static IFunctionInvocator Create(Action<IEnumerable<Variant>, InvocationContext> invoke)
        {
            // Wraps an action. The wrapper returns an empty sequence after the action runs.
            Contract.ArgumentNotNull(invoke, "invoke");
            return new InvocatorWithVoid(invoke);
        }

        /// <summary>
        ///     Creates a <see cref="IFunctionInvocator"/> which returns a result value.
        /// </summary>
        /// <param name="invoke">The function invocation callback.</param>
        /// <returns>A callback invocator.</returns>
        public static IFunctionInvocator CreateWithReturnValue(Func<IEnumerable<Variant>, InvocationContext, IEnumerable<Variant>> invoke)
        {
            // Wraps a function whose returned sequence is passed through unchanged.
            Contract.ArgumentNotNull(invoke, "invoke");
            return new InvocatorWithResult(invoke);
        }
        #endregion

        #region Private types
        /// <summary>
        ///     Function invocator with no return result.
        /// </summary>
        /// <seealso cref="Lanrotor.Protocol.Framework.Gadgets.Model.IFunctionInvocator" />
        private sealed class InvocatorWithVoid : IFunctionInvocator
        {
            private readonly Action<IEnumerable<Variant>, InvocationContext> _invoke;

            public InvocatorWithVoid(Action<IEnumerable<Variant>, InvocationContext> invoke)
            {
                _invoke = invoke;
            }

            IEnumerable<Variant> IFunctionInvocator.Invoke(IEnumerable<Variant> arguments, InvocationContext context)
            {
                // Exceptions from the callback are not caught here, so they reach the caller.
                _invoke(arguments, context);

                // A void call still produces an empty, non-null result sequence.
                return Enumerable.Empty<Variant>();
            }
        }

        /// <summary>
        ///     Function invocator with a return result.
        /// </summary>
        /// <seealso cref="Lanrotor.Protocol.Framework.Gadgets.Model.IFunctionInvocator" />
        private sealed class InvocatorWithResult : IFunctionInvocator
        {
            private readonly Func<IEnumerable<Variant>, InvocationContext, IEnumerable<Variant>> _invoke;

            public InvocatorWithResult(Func<IEnumerable<Variant>, InvocationContext, IEnumerable<Variant>> invoke)
            {
                _invoke = invoke;
            }

            IEnumerable<Variant> IFunctionInvocator.Invoke(IEnumerable<Variant> arguments, InvocationContext context)
            {
                // Returns exactly what the callback returns.
                return _invoke(arguments, context);
            }
        }
        #endregion
    }
}
