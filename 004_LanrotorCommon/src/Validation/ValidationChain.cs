/*
 * Runs a fixed list of validations against one context and reports every result along with the
 * highest severity seen. The chain can also be enumerated to inspect the validations.
 */
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Collections;

namespace Lanrotor.Common.Validation {
  public sealed class ValidationChain : IEnumerable<IValidation> {
    private readonly IValidation[] _validations;

    internal ValidationChain(IEnumerable<IValidation> validations) {
      // Copied to an array once, so later changes to the source sequence do not change which
      // validations run.
      _validations = validations.ToArray();
    }

    public IEnumerable<ValidationResult> Validate(ValidationContext context, out ValidationState maxSeverity) {
      Contract.ArgumentNotNull(context, "context");

      List<ValidationResult> results = new List<ValidationResult>(_validations.Length);
      ValidationResult result;
      // Starting at Success means an empty chain returns an empty list and Success.
      maxSeverity = ValidationState.Success;

      foreach (IValidation validation in _validations) {
        result = validation.Evaluate(context);
        results.Add(result);

        // Severity is ranked by the enum's numeric order, and results keep the chain's order.
        if (maxSeverity < result.Severity)
          maxSeverity = result.Severity;
      }

      return results;
    }

    #region IEnumerable<IValidation> Members

    IEnumerator<IValidation> IEnumerable<IValidation>.GetEnumerator() {
      return new ArrayEnumerator<IValidation>(_validations);
    }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return new ArrayEnumerator<IValidation>(_validations);
    }

    #endregion
  }
}
