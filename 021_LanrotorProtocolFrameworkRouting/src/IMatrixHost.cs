/*
 * Exposes the Matrix that an object holds.
 */
namespace Lanrotor.Protocol.Framework.Routing
{
	public interface IMatrixHost
	{
		Matrix Matrix { get; }
	}
}
