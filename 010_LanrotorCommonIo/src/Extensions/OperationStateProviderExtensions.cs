/*
 * Reduces an operation state to a yes/no online answer, so callers need not match individual enum
 * values.
 */
using System;

namespace Lanrotor.Common.Io.Extensions
{
    public static class OperationStateProviderExtensions
    {
        public static Boolean IsOnline(this IOperationStateProvider provider)
        {
            switch (provider.OperationState)
            {
                // Connected and Valid count as online; Disconnected, Idle and any other value fall
                // through to false.
                case OperationState.Connected:
                case OperationState.Valid:
                    return true;
                default:
                    return false;
            }
        }
    }
}
