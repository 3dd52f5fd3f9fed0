using System;
using System.Collections.Generic;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Creates and holds the live transfer jobs of a file system.
    /// </summary>
    public interface IFileTransferManager
    {
        IEnumerable<ITransferJob> Jobs { get; }

        UploadJob CreateUploadJob(Address address, Guid handle);

        DownloadJob CreateDownloadJob(Address address, Guid handle);
    }
}
