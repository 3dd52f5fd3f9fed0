/*
 * Typed wrappers that cast the IEntityLookup result with as.
 */
namespace Lanrotor.Protocol.Drivers.Extensions
{
    using System;
    using System.Runtime.CompilerServices;


    public static class EntityLookupExtension
    {
        #region Methods

        /// <summary>
        /// Yields null when the result is not a T, so a wrong type looks the same as a null result.
        /// </summary>
        public static T Lookup<T>(this IEntityLookup lookup, INode root, ObjectIdentifier path) where T : class, IEntity
        {
                return lookup.Lookup(root, path) as T;
        }

        public static T LookupWhile<T>(this IEntityLookup lookup, INode root, ObjectIdentifier path, Func<IEntity, int, bool> predicate, out int count) where T : class, IEntity
        {
                return lookup.LookupWhile(root, path, predicate, out count) as T;
        }
        #endregion
    }
}
