using System;
using System.IO;

namespace Tests.LanrotorCommonFileSystem
{
    /// <summary>
    /// A fresh folder under the temporary path, deleted with its content on dispose.
    /// </summary>
    internal sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
        }

        public string Path { get; }

        public string Combine(params string[] names)
        {
            return System.IO.Path.Combine(Path, System.IO.Path.Combine(names));
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
