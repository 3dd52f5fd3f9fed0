/*
 * One overload per component kind, each taking caller state and returning a result; a component's
 * Accept picks the overload.
 */
namespace Lanrotor.Protocol.Framework.Routing
{
	internal interface IComponentVisitor<TState, TResult>
	{
		TResult Visit(Source component, TState state);
		TResult Visit(Target component, TState state);
		TResult Visit(Connection component, TState state);
		TResult Visit(TargetOperationState component, TState state);
	}
}
