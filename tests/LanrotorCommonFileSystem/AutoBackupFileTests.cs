/*
 * Checks that AutoBackupFile, over a file in a mounted temporary folder, keeps the previous
 * committed content as a backup, leaves the file alone when a write returns Abort, and can restore
 * the backup.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Lanrotor.Common.FileSystem;
using Xunit;

namespace Tests.LanrotorCommonFileSystem
{
    public class AutoBackupFileTests
    {
        /// <summary>
        /// Hands back the given result, so each lambda tells WriteSecure whether to keep what it
        /// wrote.
        /// </summary>
        private static AutoBackupFile.Result Write(Stream stream, string text, AutoBackupFile.Result result)
        {
            // The writer closes the stream, as callers' writers do.
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(text);
            }
            return result;
        }

        [Fact]
        public void AutoBackupFileKeepsABackupAndRestoresFromIt()
        {
            using (var temp = new TempFolder())
            using (var fs = FileSystem.Create())
            {
                var mount = fs.Mount(new Address(temp.Path), "data", new MountContext());
                var backup = new AutoBackupFile(mount.GetOrCreateFile("settings.xml"), 2);

                backup.WriteSecure(s => Write(s, "v1", AutoBackupFile.Result.Commit));
                // The first commit has no earlier content, so no backup exists yet.
                Assert.Empty(backup.History);
                backup.WriteSecure(s => Write(s, "v2", AutoBackupFile.Result.Commit));
                backup.WriteSecure(s => Write(s, "v3", AutoBackupFile.Result.Abort));

                Assert.Equal("v2", File.ReadAllText(temp.Combine("settings.xml")));
                Assert.Equal("v1", MountTests.ReadText(backup.History.Single()));
                Assert.StartsWith("settings.xml.backup.", backup.History.Single().Address.Name);

                // Restore puts v1 back, and the test expects the replaced v2 to be kept beside it
                // with a .corrupt suffix.
                Assert.True(backup.Restore());
                Assert.Equal("v1", File.ReadAllText(temp.Combine("settings.xml")));
                Assert.Equal("v2", File.ReadAllText(temp.Combine("settings.xml.corrupt")));
                Assert.Equal(MD5.HashData(Encoding.ASCII.GetBytes("v1")), backup.HeadHash);
            }
        }
    }
}
