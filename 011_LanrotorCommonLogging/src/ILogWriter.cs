/*
 * Contract for a named log sink that filters by severity and writes messages.
 */
namespace Lanrotor.Common.Logging
{
	public interface ILogWriter
	{
		string Name { get; }

		bool IsEnabled(Severity severity);
		void Write(Severity severity, string message);
	}
}
