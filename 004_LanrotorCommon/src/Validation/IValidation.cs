namespace Lanrotor.Common.Validation
{
    /// <summary>
    /// Represents a interface that triggers a validation.
    /// </summary>
    public interface IValidation
    {
        /// <summary>
        /// Evaluates the validation.
        /// </summary>
        ValidationResult Evaluate(ValidationContext context);
    }
}
