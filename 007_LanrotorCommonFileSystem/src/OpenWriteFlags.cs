using System;

namespace Lanrotor.Common.FileSystem
{
    [Flags]
    public enum OpenWriteFlags
    {
        /// <summary>Creates the file, or truncates it if it exists.</summary>
        Create = 1
    }
}
