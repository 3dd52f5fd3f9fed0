using System;
using System.Collections.Generic;

namespace Lanrotor.Common.Validation
{
    /// <summary>
    /// Represents a interface for a simple validation chain builder.
    /// </summary>
    public interface IValidationChainFactory
    {
        /// <summary>
        /// Each With returns a factory for further calls, so validations chain. Finish produces the
        /// ValidationChain.
        /// </summary>
        IValidationChainFactory With(IValidation validation);

        IValidationChainFactory With(IEnumerable<IValidation> validation);

        IValidationChainFactory With(Func<ValidationContext, ValidationResult> validation);

        ValidationChain Finish();
    }
}
