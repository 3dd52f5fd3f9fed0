/*
 * Declares a call that maps Variant arguments and an invocation context to Variant results.
 */
namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    using System.Collections.Generic;
    using Lanrotor.Common.Types;
    using Lanrotor.Protocol.Drivers;

    public interface IFunctionInvocator
    {
        IEnumerable<Variant> Invoke(IEnumerable<Variant> arguments, InvocationContext context);
    }
}
