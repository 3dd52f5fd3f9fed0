/*
 * Wraps an Ember+ function: the constructor copies its path and turns the glow argument and result
 * descriptions into FunctionItem arrays. Invoking goes through RequestInvocation, which first
 * records this function in the shared invocation cache under the invocation identifier and then
 * enqueues an Invoke command carrying path, identifier and arguments. When an InvocationResult
 * comes back, Accept converts its values to variants and inserts a FunctionInvocationResult under
 * that identifier.
 */
using Ember.Dtd.Glow;

using Lanrotor.Common.Extensions;
using Lanrotor.Common.Types;
using Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands;
using Lanrotor.Protocol.Drivers.EmberPlus.Transform;
using Lanrotor.Protocol.Framework.Gadgets;
using FunctionReferenceT = Lanrotor.Protocol.Drivers.Function;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
{
    using System;
    using System.Collections.Generic;

    using System.Linq;
    internal sealed class Function : FunctionReferenceT
    {
        private readonly Int32[] _path;
        private readonly FunctionItem[] _arguments;
        private readonly FunctionItem[] _result;
        private readonly InvocationCache<Function> _invocations;

        public Function(INode parent, Ember.Dtd.Glow.Function glow, InvocationCache<Function> cache)
          : base(parent, new Identifier(glow.Number, glow.Identifier), dirty: true, description: null)
        {
            _path = glow.Path;
            _invocations = cache;

            _arguments = TransformTuples(glow.Arguments);
            _result = TransformTuples(glow.Result);
        }

        public void Accept(InvocationResult result)
        {
            // A result that carries no identifier is recorded under -1.
            Int32 invocationId = (Int32)result.Identifier.GetValueOrDefault(-1);

            // The null-conditional yields null when the result has no values; the else branch then
            // stores an empty sequence, so a result always has a value list.
            var results = result.Result
                ?.Select(value => Primitive.Value(value))
                .ToArray();

            if (results != null) {
                InsertInvocationResult(
                    new FunctionInvocationResult(invocationId, result.Success, results)
                );
            } else {
                InsertInvocationResult(
                    new FunctionInvocationResult(invocationId, result.Success, Enumerable.Empty<Variant>())
                );
            }
        }

        #region Function Members

        public override IEnumerable<FunctionItem> Arguments { get { return _arguments; } }
        public override IEnumerable<FunctionItem> Result { get { return _result; } }

        protected override void RequestInvocation(IMessageQueue queue, Int32 identifier, IEnumerable<Variant> arguments, InvocationContext context)
        {
            try {
                // The cache entry is made before the Invoke is queued. If the cache throws
                // InvalidOperationException, the Invoke is never enqueued, and the catch ends the
                // request without rethrowing.
                _invocations.Enqueue(identifier, this);

                queue.Enqueue(
                    new Invoke(_path, identifier, arguments.AsArray())
                );
            } catch(InvalidOperationException) {
            }
        } // End of RequestInvocation Method

        #endregion

        #region Private Methods

        private FunctionItem[] TransformTuples(TupleItemDescription[] tuples)
        {
            // Absent tuple lists become empty arrays, so Arguments and Result never return null.
            if (tuples == null) {
                return new FunctionItem[0];
            }

            // Keeps each tuple's name and maps its Ember type to a parameter type.
            Func<TupleItemDescription, FunctionItem> transform = tuple => new FunctionItem(tuple.Name, Primitive.ParameterType(tuple.Type.Value));

            return tuples
                .Select(tuple => transform(tuple))
                .ToArray();
        } // End of TransformTuples Method

        #endregion
    } // End of Class Function
} // End of Namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
