/*
 * Options for resolving an address into an entry; None is its only value.
 */
namespace Lanrotor.Common.FileSystem
{
    public enum ResolveFlags
    {
        None
    }
}
