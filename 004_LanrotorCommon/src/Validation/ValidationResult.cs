/*
 * Immutable outcome of one validation: a condition name, a severity and a message.
 */
using Lanrotor.Common.Extensions;

using System.Runtime.CompilerServices;

namespace Lanrotor.Common.Validation
{
	public sealed class ValidationResult
	{
		public ValidationResult(string condition, ValidationState severity, string message)
		{
			// condition must pass IsVisible; message may be empty but not null, as the stock
			// validations pass string.Empty on success.
			Contract.Argument(condition.IsVisible(), nameof(condition), "condition must be a visible string.");
			Contract.ArgumentNotNull(message, nameof(message));

			Condition = condition;
			Message = message;
			Severity = severity;
		}

		public string Condition { get; }

		public string Message { get; }

		public ValidationState Severity { get; }

		/// <summary>
		/// True for any severity whose enum value is below CriticalError.
		/// </summary>
		public bool CanContinue => Severity < ValidationState.CriticalError;
	}
}
