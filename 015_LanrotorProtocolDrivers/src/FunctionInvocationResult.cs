/*
 * An immutable record of one invocation's outcome: the invocation identifier, a nullable success
 * flag, the result values and an optional exception.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System;
    using Lanrotor.Common.Extensions;
    using Lanrotor.Common.Types;
    using Lanrotor.Common.Validation;

    public sealed class FunctionInvocationResult
    {
        public FunctionInvocationResult(int identifier, bool? success, System.Collections.Generic.IEnumerable<Variant> result, Exception ex = null)
        {
            // A null result sequence throws, so pass an empty one when there are no values. The
            // values are materialized through AsArray.
            Contract.ArgumentNotNull(result, nameof(result));
            this.Exception = ex;
            this.Identifier = identifier;
            this.Success = success;
            this.Result = result.AsArray();
        }

        public Exception Exception
        {
            get;
        }

        public int Identifier
        {
            get;
        }

        public bool? Success
        {
            get;
        }

        public System.Collections.Generic.IReadOnlyList<Variant> Result
        {
            get;
        }
    }
}
