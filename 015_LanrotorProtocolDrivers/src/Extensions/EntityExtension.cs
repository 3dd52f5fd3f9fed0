/*
 * Adds two helpers on IEntity: a test of its dirty flags and a way to tell which of the four
 * entity kinds an object is. The kind is found by double dispatch: GetEntityType passes a shared
 * resolver to the entity's Accept, and the entity calls back the Visit overload for its own
 * interface.
 */
namespace Lanrotor.Protocol.Drivers.Extensions
{
    using System.Runtime.CompilerServices;
    using Lanrotor.Common;


    public static class EntityExtension
    {
        #region Methods

        /// <summary>
        /// True when any flag of property is set in DirtyFlags. Example: DirtyFlags
        /// Value|Description (0x2002) against Value (0x2000) gives 0x2000, so true; None always
        /// gives false.
        /// </summary>
        public static bool IsPropertyDirty(this IEntity entity, Property property)
        {
            return (entity.DirtyFlags & property) != 0;
        }

        public static EntityType GetEntityType(this IEntity entity)
        {
            return EntityTypeResolver.GetType(entity);
        }
        #endregion

        /// <summary>
        /// Holds no fields, so one private instance serves every call; each Visit ignores its Unit
        /// state.
        /// </summary>
        private sealed class EntityTypeResolver : IEntityVisitor<Unit, EntityType>
        {
            private static readonly EntityTypeResolver s_instance = new EntityTypeResolver();

            private EntityTypeResolver()
            { }

            public static EntityType GetType(IEntity entity)
            {
                return entity.Accept(s_instance, Unit.Ignore);
            }

            #region IEntityVisitor<Unit,EntityType> Members

            EntityType IEntityVisitor<Unit, EntityType>.Visit(INode entity, Unit state)
            {
                return EntityType.Node;
            }

            EntityType IEntityVisitor<Unit, EntityType>.Visit(IMatrixNode entity, Unit state)
            {
                return EntityType.MatrixNode;
            }

            EntityType IEntityVisitor<Unit, EntityType>.Visit(IParameter entity, Unit state)
            {
                return EntityType.Parameter;
            }

            EntityType IEntityVisitor<Unit, EntityType>.Visit(IFunction entity, Unit state)
            {
                return EntityType.Function;
            }

            #endregion
        }
    }
}
