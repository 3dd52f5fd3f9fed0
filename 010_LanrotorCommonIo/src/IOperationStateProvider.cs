/*
 * Contract for objects that expose a current OperationState and raise an event when it changes.
 */
using System;

namespace Lanrotor.Common.Io
{
    public interface IOperationStateProvider
    {
        OperationState OperationState { get; }
        event EventHandler<OperationStateChangedEventArgs> OperationStateChanged;
    }
}
