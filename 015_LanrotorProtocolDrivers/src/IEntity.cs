/*
 * The contract shared by every tree entity: identity, dirty state, property reporting filtered by
 * a Property mask, and Accept for typed double dispatch.
 */
namespace Lanrotor.Protocol.Drivers
{
    using Lanrotor.Common;
    using Lanrotor.Common.Types;


    public interface IEntity
    {
        #region Properties

        Identifier Identifier { get; }
        Property DirtyFlags { get; }
        bool IsDirty { get; set; }
        bool IsMutable { get; }
        #endregion

        #region Methods

        /// <summary>
        /// required is a Property mask; AddPropertyIfRequired tests each property against it.
        /// </summary>
        void Visit(IEntityPropertyVisitor node, Property required);

        TResult Accept<TState, TResult>(IEntityVisitor<TState, TResult> visitor, TState state);
        #endregion
    }
}
