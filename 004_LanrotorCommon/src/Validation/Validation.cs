/*
 * Turns a delegate into an IValidation; the wrapper rejects a null context and otherwise returns
 * whatever the delegate produces.
 */
using System;

namespace Lanrotor.Common.Validation
{
	public sealed class Validation
	{
		public static IValidation Create(Func<ValidationContext, ValidationResult> evaluate)
		{
			Contract.ArgumentNotNull(evaluate, nameof(evaluate));
			return new GenericValidation(evaluate);
		}

		private sealed class GenericValidation : IValidation
		{
			private readonly Func<ValidationContext, ValidationResult> _evaluate;

			public GenericValidation(Func<ValidationContext, ValidationResult> evaluate) => _evaluate = evaluate;

			ValidationResult IValidation.Evaluate(ValidationContext context)
			{
				Contract.ArgumentNotNull(context, nameof(context));
				return _evaluate(context);
			}
		}
	}
}
