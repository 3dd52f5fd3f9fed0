/*
 * Read-only severity filter: an on/off lookup per severity plus an integer State value.
 */
namespace Lanrotor.Common.Logging
{
	public interface IReadOnlySeverityMap
	{
		int State { get; }
		bool GetState(Severity severity);
	}
}
