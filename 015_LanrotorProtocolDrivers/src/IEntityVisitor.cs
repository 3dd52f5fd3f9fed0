/*
 * A visitor with one Visit per entity interface; IEntity.Accept selects the overload that matches
 * the entity's own kind.
 */
namespace Lanrotor.Protocol.Drivers
{
    /// <remarks>
    /// Please turn off the formatter.
    /// </remarks>
    public interface IEntityVisitor<TState, TResult>
    {
        #region Methods

        TResult Visit(INode entity, TState state);

        TResult Visit(IMatrixNode entity, TState state);

        TResult Visit(IParameter entity, TState state);

        TResult Visit(IFunction entity, TState state);
        #endregion
    }
}
