/*
 * A named log writer setting whose value is held as a Variant.
 */
namespace Lanrotor.Common.Logging
{
	public interface ILogWriterProperty
	{
		string Name { get; }
		global::Lanrotor.Common.Types.Variant Value { get; }
	}
}
