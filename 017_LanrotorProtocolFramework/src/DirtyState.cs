/*
 * Packs a dirty marker and a set of Property flags into one uint, with bit 31 as the marker and
 * the lower 31 bits as the flags. The instance members wrap the private _flags field: each calls a
 * matching static helper and stores the returned value. Code that holds a raw uint can call the
 * static helpers directly and get the same rules without an instance. Marking an entry dirty
 * through Set also passes the marker up to a parent IEntity.
 */
namespace Lanrotor.Protocol.Framework
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using Common.Validation;
    using Drivers;

    public sealed class DirtyState
    {
        private uint _flags;

        private const uint DirtyFlagMask = 0x80000000;
        /// <summary>
        /// Covers every bit except bit 31, so a Property value that used bit 31 would read back as
        /// the dirty marker and vanish from DirtyFlags.
        /// </summary>
        private const uint PropertyFlagMask = ~IsDirtyBit;
        private const uint IsDirtyBit = 0x80000000;

        public DirtyState(bool isDirty = default(bool), Property dirtyFlags = default(Property))
        {
            _flags = Initialize(isDirty, dirtyFlags);
        }

        public DirtyState(DirtyStateInitializer state)
            : this(state.IsDirty, state.DirtyFlags)
        {
        }

        public bool IsDirty
        {
            get { return GetDirtyState(_flags); }
        }

        public Property DirtyFlags
        {
            get { return GetDirtyProperties(_flags); }
        }

        public void Set(bool isDirty, [NotNull] IEntity parent)
        {
            Set(isDirty, default(Property), parent);
        }

        public void Set(bool isDirty, Property property, [NotNull] IEntity parent)
        {
            _flags = Set(ref _flags, isDirty, property, parent);
        }

        /// <summary>
        /// ORs the property in without setting the dirty marker or touching any parent; for
        /// example, flags 0x80000001 with a property of value 0x4 become 0x80000005.
        /// </summary>
        public void SetFlag(Property property)
        {
            _flags = SetDirtyProperty(_flags, property);
        }

        public void Reset()
        {
            _flags = Reset(_flags);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static uint SetDirtyProperty(uint flags, Property property)
        {
            return flags | (uint)property;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static uint Set(ref uint flags, bool isDirty, [NotNull] IEntity parent)
        {
            return Set(ref flags, isDirty, default(Property), parent);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static uint Set(ref uint flags, bool isDirty, Property property, [NotNull] IEntity parent)
        {
            Contract.ArgumentNotNull(parent, nameof(parent));

            // Read before flags is changed, because the decision whether to notify the parent
            // depends on the state before this call.
            var wasDirty = (flags & IsDirtyBit) != default(uint);
            if (isDirty)
            {
                // The parent is assigned only when this entry was clean or the parent reports
                // clean; otherwise it already reports dirty and is left alone.
                if (!wasDirty || !parent.IsDirty)
                {
                    flags = flags | IsDirtyBit | (uint)property;
                    parent.IsDirty = true;
                }
                else
                {
                    flags = IsDirtyBit | flags | (uint)property;
                }
            }
            else
            {
                // Clearing drops the property bits along with the marker, and the parent is not
                // touched.
                flags = default(uint);
            }

            return flags;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static uint Reset(uint flags)
        {
            // The incoming value is not read; the result is zero whatever flags holds.
            return default(uint);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static uint Initialize(bool isDirty, Property properties)
        {
            // For example, isDirty true with a Property of value 0x5 gives 0x80000005;
            // GetDirtyProperties then masks it back to 0x5, and GetDirtyState reports true.
            return (isDirty ? IsDirtyBit : 0) | (uint)properties;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static uint Initialize(DirtyStateInitializer state)
        {
            return Initialize(state.IsDirty, state.DirtyFlags);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static Property GetDirtyProperties(uint flags)
        {
            return (Property)(flags & PropertyFlagMask);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool GetDirtyState(uint flags)
        {
            return (flags & IsDirtyBit) != default(uint);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static string ToString(uint flags)
        {
            return string.Format("DirtyState (IsDirty = {0}, Flags = {1})",
                                 GetDirtyState(flags),
                                 GetDirtyProperties(flags));
        }

        public override string ToString()
        {
            return ToString(_flags);
        }
    }
}
