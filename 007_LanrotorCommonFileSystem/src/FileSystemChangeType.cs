/*
 * Bit flags for the kinds of change reported on entries, combinable.
 */
using System;

namespace Lanrotor.Common.FileSystem
{
    [Flags]
    public enum FileSystemChangeType
    {
        Created = 1,
        Deleted = 2,
        Modified = 4,
        Renamed = 8
    }
}
