/*
 * A callable entity below a node: argument and result item lists, a result cache, and a request
 * that places an invocation with an identifier and a context on a message queue.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System.Collections.Generic;

    using Lanrotor.Common.Types;


    public interface IFunction : IEntity
    {
        #region Properties

        INode Parent { get; }
        IEnumerable<FunctionItem> Arguments { get; }
        IEnumerable<FunctionItem> Result { get; }
        FunctionInvocationResultCache ResultCache { get; }
        #endregion

        #region Methods

        void RequestInvocation(IMessageQueue queue, int identifier, IEnumerable<Variant> arguments, InvocationContext context);
        #endregion
    }
}
