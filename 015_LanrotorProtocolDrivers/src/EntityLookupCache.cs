/*
 * Stateless IEntityLookup that forwards both lookups to the ObjectIdentifier path methods.
 * Instance is the shared default that ProtocolWithDeviceModel uses.
 */
namespace Lanrotor.Protocol.Drivers
{
	using Lanrotor.Common;

	public sealed class EntityLookupCache : IEntityLookup
	{
		public static readonly IEntityLookup Instance = new EntityLookupCache();

		public void Dispose()
		{
			// No resources are held; Dispose only suppresses finalization.
			System.GC.SuppressFinalize(this);
		}

		IEntity IEntityLookup.Lookup(INode root, ObjectIdentifier path)
		{
			return path.Lookup(root);
		}

		IEntity IEntityLookup.LookupWhile(INode root, ObjectIdentifier path, System.Func<IEntity, int, bool> predicate, out int count)
		{
			return path.LookupWhile(root, predicate, out count);
		}
	}
}
