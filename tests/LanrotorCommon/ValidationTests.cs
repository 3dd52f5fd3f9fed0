/*
 * Checks that each Contract guard throws its own exception type. It also checks that a validation
 * chain runs its checks in order and returns each result along with the worst state found.
 */
using System;
using System.Linq;
using Lanrotor.Common.Validation;
using Xunit;

namespace Tests.LanrotorCommon
{
    public class ValidationTests
    {
        [Fact]
        public void Contract_ThrowsTheExceptionOfEachRule()
        {
            Assert.Equal("name", Assert.Throws<ArgumentNullException>(() => Contract.ArgumentNotNull<object>(null, "name")).ParamName);
            Assert.Throws<ArgumentException>(() => Contract.Argument(false, "x"));
            // Offset 2 plus count 2 ends past the 3-element array and throws. Offset 3 with count
            // 0 ends exactly at the array's end and passes.
            Assert.Throws<ArgumentOutOfRangeException>(() => Contract.ArgumentWithinRange(new int[3], 2, 2));
            Contract.ArgumentWithinRange(new int[3], 3, 0);
            Assert.Throws<ArgumentOutOfRangeException>(() => Contract.ArgumentWithinRange(11L, 0L, 10L, "v"));
            Assert.Throws<InvalidOperationException>(() => Contract.IsTrue(false, () => new InvalidOperationException()));
            // The true flag marks the object as disposed, so the guard throws.
            Assert.Throws<ObjectDisposedException>(() => Contract.NotDisposed(true, new System.IO.MemoryStream()));
        }

        [Fact]
        public void ValidationChain_RunsEveryValidationAndReportsTheWorstSeverity()
        {
            var chain = ValidationChainFactory.Create()
                .With(context => new ValidationResult("a", ValidationState.Error, "bad"))
                .With(context => new ValidationResult("b", ValidationState.CriticalError, "worse"))
                .With(context => new ValidationResult("c", ValidationState.Success, string.Empty))
                .Finish();

            // All three validations run, even after the critical one, and worst receives the most
            // severe state.
            var results = chain.Validate(ValidationContext.Default, out var worst).ToArray();

            Assert.Equal(new[] { "a", "b", "c" }, results.Select(r => r.Condition));
            Assert.Equal(ValidationState.CriticalError, worst);
            // Error still allows continuing; CriticalError does not.
            Assert.True(results[0].CanContinue);
            Assert.False(results[1].CanContinue);
        }
    }
}
