/*
 * Builder that collects validations in the order of the With calls, each call returning the same
 * factory for chaining, and hands the collected list to a ValidationChain on Finish.
 */
using System;
using System.Collections.Generic;

namespace Lanrotor.Common.Validation
{
	public sealed class ValidationChainFactory : IValidationChainFactory
	{
		private readonly List<IValidation> _validations = new List<IValidation>();

		public static IValidationChainFactory Create() => new ValidationChainFactory();

		IValidationChainFactory IValidationChainFactory.With(IValidation validation)
		{
			Contract.ArgumentNotNull(validation, nameof(validation));
			_validations.Add(validation);
			return this;
		}

		IValidationChainFactory IValidationChainFactory.With(IEnumerable<IValidation> validation)
		{
			Contract.ArgumentNotNull(validation, nameof(validation));
			_validations.AddRange(validation);
			return this;
		}

		IValidationChainFactory IValidationChainFactory.With(Func<ValidationContext, ValidationResult> validation)
		{
			Contract.ArgumentNotNull(validation, nameof(validation));
			// A bare delegate is wrapped through Validation.Create, so it gets the same
			// null-context guard as other validations.
			_validations.Add(Validation.Create(validation));
			return this;
		}

		ValidationChain IValidationChainFactory.Finish() => new ValidationChain(_validations);

		private ValidationChainFactory() { }
	}
}
