/*
 * Drives FileTransferManager jobs over a mounted temporary folder. A download job writes 1000
 * bytes in two pieces and an upload job reads them back in 300-byte chunks, while a shared list
 * records each job's state changes. A second test expects jobs to be refused for a missing file
 * and for a reused handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Lanrotor.Common.FileSystem;
using Xunit;

namespace Tests.LanrotorCommonFileSystem
{
    public class TransferTests
    {
        [Fact]
        public void DownloadJobWritesAFileAndUploadJobReadsIt()
        {
            using (var temp = new TempFolder())
            using (var fs = FileSystem.Create())
            {
                fs.Mount(new Address(temp.Path), "data", new MountContext());
                var address = new Address("data/in/x.bin");
                // Casting i to byte wraps it, so the content runs from 0 to 255 and then starts
                // again at 0.
                var content = Enumerable.Range(0, 1000).Select(i => (byte)i).ToArray();
                var states = new List<TransferState>();

                var download = fs.FileTransferManager.CreateDownloadJob(address, Guid.NewGuid());
                download.StateChanged += (s, e) => states.Add(e.State);
                Assert.Same(download, fs.FileTransferManager.Jobs.Single());
                download.Write(content, 0, 600);
                download.Write(content, 600, 400);
                download.Complete();

                Assert.Equal(content, File.ReadAllBytes(temp.Combine("in", "x.bin")));
                Assert.Equal(MD5.HashData(content), download.Hash);
                // A completed download is expected to leave the job list.
                Assert.Empty(fs.FileTransferManager.Jobs);

                var upload = fs.FileTransferManager.CreateUploadJob(address, Guid.NewGuid());
                upload.StateChanged += (s, e) => states.Add(e.State);
                var read = new MemoryStream();
                var buffer = new byte[300];
                // Read returns how many bytes it filled, here 300, 300, 300 and 100, and only
                // those bytes are copied.
                while (!upload.IsTransferComplete)
                {
                    read.Write(buffer, 0, upload.Read(buffer, 0, buffer.Length));
                }
                upload.Abort();

                Assert.Equal(content, read.ToArray());
                // Exactly one event per job is expected: Completed from the download and Aborted
                // from the upload.
                Assert.Equal(new[] { TransferState.Completed, TransferState.Aborted }, states);
                Assert.Throws<ObjectDisposedException>(() => upload.Read(buffer, 0, 1));
            }
        }

        [Fact]
        public void UploadOfMissingFileAndDuplicateHandleAreRejected()
        {
            using (var temp = new TempFolder())
            using (var fs = FileSystem.Create())
            {
                fs.Mount(new Address(temp.Path), "data", new MountContext());
                Assert.Equal(ExceptionType.FileNotFound,
                    Assert.Throws<FileSystemException>(() => fs.FileTransferManager.CreateUploadJob(new Address("data/none.bin"), Guid.NewGuid())).ExceptionType);

                var handle = Guid.NewGuid();
                // Reusing this handle for another address must fail, even though the first job
                // stays open.
                fs.FileTransferManager.CreateDownloadJob(new Address("data/a.bin"), handle);
                Assert.Equal(ExceptionType.InvalidOperationException,
                    Assert.Throws<FileSystemException>(() => fs.FileTransferManager.CreateDownloadJob(new Address("data/b.bin"), handle)).ExceptionType);
            }
        }
    }
}
