/*
 * Receives components as they become dirty, which are sources, targets or TargetOperationState
 * wrappers.
 */
namespace Lanrotor.Protocol.Framework.Routing
{
	internal interface IComponentSink
	{
		void Insert(IComponent component);
	}
}
