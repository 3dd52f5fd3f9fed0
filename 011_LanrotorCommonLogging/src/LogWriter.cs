namespace Lanrotor.Common.Logging
{
	/// <summary>
	/// Shared log writers.
	/// </summary>
	public static class LogWriter
	{
		/// <summary>
		/// Writes nothing; every severity is disabled.
		/// </summary>
		public static readonly ILogWriter Default = new NullWriter();

		private sealed class NullWriter : ILogWriter
		{
			public string Name => "Default";

			public bool IsEnabled(Severity severity)
			{
				return false;
			}

			public void Write(Severity severity, string message)
			{
			}
		}
	}
}
