using System;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Represents an upload or a download of a file.
    /// </summary>
    public interface ITransferJob : IDisposable
    {
        Guid Handle { get; }

        Address Address { get; }

        event EventHandler<TransferJobStateChangedEventArgs> StateChanged;
    }
}
