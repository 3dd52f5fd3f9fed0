namespace Lanrotor.Common.Logging
{
	/// <summary>
	/// Severities enabled as a bit mask, one bit per Severity value (bit n for value n).
	/// </summary>
	public sealed class SeverityMap : IReadOnlySeverityMap
	{
		/// <summary>
		/// Every severity is enabled.
		/// </summary>
		public static readonly IReadOnlySeverityMap Enabled = new SeverityMap(~0);

		private readonly int _state;

		public SeverityMap(int state)
		{
			_state = state;
		}

		public int State => _state;

		public bool GetState(Severity severity)
		{
			return (_state & (1 << (int) severity)) != 0;
		}
	}
}
