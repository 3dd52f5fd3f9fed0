using System.IO;

namespace Lanrotor.Common.FileSystem.Internal
{
    /// <summary>
    /// A memory stream that stays usable after a writer has closed it.
    /// </summary>
    internal sealed class NonDisposableMemoryStream : MemoryStream
    {
        protected override void Dispose(bool disposing)
        {
        }
    }
}
