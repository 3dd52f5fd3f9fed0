namespace Lanrotor.Common.Logging.Extensions
{
	public static class LogWriterExtensions
	{
		/// <summary>
		/// Formats the message only when the severity is enabled.
		/// </summary>
		public static void Write(this ILogWriter logger, Severity severity, string format, params object[] args)
		{
			if (logger.IsEnabled(severity))
			{
				logger.Write(severity, string.Format(format, args));
			}
		}
	}
}
