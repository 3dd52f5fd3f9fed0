/*
 * Double-dispatch entry point: each component calls the visitor overload for its own kind.
 */
namespace Lanrotor.Protocol.Framework.Routing 
{
    internal interface IComponent
    {
        TResult Accept<TState, TResult>(IComponentVisitor<TState, TResult> visitor, TState state);
    }
}
