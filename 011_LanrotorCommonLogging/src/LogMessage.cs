namespace Lanrotor.Common.Logging
{
	/// <summary>
	/// A message as it was logged, with its severity.
	/// </summary>
	public sealed class LogMessage
	{
		public LogMessage(Severity severity, string message)
		{
			Severity = severity;
			Message = message;
		}

		public Severity Severity { get; }

		public string Message { get; }
	}
}
