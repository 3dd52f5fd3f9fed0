/*
 * Carries a dirty marker and Property flags as an immutable pair, which DirtyState's constructor
 * and Initialize unpack into one uint.
 */
namespace Lanrotor.Protocol.Framework
{
    using Drivers;

    public struct DirtyStateInitializer
    {
        public DirtyStateInitializer(bool isDirty, Property dirtyFlags)
        {
            IsDirty = isDirty;
            DirtyFlags = dirtyFlags;
        }

        public bool IsDirty { get; }

        public Property DirtyFlags { get; }
    }
}
