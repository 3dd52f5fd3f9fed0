/*
 * Internal contract adding connection bookkeeping (last connect time, reconnect period, connected
 * and pending flags, Connect trigger) to state reporting.
 */
using System;

namespace Lanrotor.Common.Io
{
    internal interface IStream : IOperationStateProvider
    {
        DateTime TimeOfLastConnect { get; }
        TimeSpan ReconnectPeriod { get; }
        Boolean IsConnected { get; }
        Boolean IsPending { get; }
        void Connect();
    }
}
