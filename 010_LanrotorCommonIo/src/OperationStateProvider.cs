/*
 * Fixed state provider: its only instance, Default, always reports OperationState.Valid, and its
 * change event ignores handlers, so it is never raised.
 */
using System;

namespace Lanrotor.Common.Io
{
    public sealed class OperationStateProvider : IOperationStateProvider
    {
        private readonly OperationState _state;

        public static readonly IOperationStateProvider Default = new OperationStateProvider(OperationState.Valid);

        private OperationStateProvider(OperationState state)
        {
            _state = state;
        }

        event EventHandler<OperationStateChangedEventArgs> IOperationStateProvider.OperationStateChanged
        {
            // Handlers are discarded on add and remove.
            add { }
            remove { }
        }

        OperationState IOperationStateProvider.OperationState { get { return _state; } }
    }
}
