using System;

namespace Lanrotor.Common.FileSystem
{
    /// <summary>
    /// Controls how a missing entry is returned; without a flag it is returned as not existing.
    /// </summary>
    [Flags]
    public enum GetOrCreateFlags
    {
        ThrowIfNonExistent = 1,
        NullIfNonExistent = 2
    }
}
