/*
 * Checks EnumType parsing by name and by description, with defaults when nothing matches. It also
 * checks StringConverter's parsing of numbers, bools, byte arrays and enum entries, with their
 * fallbacks.
 */
using System.Globalization;
using Lanrotor.Common;
using Lanrotor.Common.Validation;
using Xunit;

namespace Tests.LanrotorCommon
{
    public class ParsingTests
    {
        private enum Color
        {
            /// <summary>
            /// Only Red has a description, for "de"; Green relies on its name.
            /// </summary>
            [NamedDescription("de", "Rot")]
            Red = 1,
            Green = 2
        }

        [Fact]
        public void EnumType_ParsesNamesAndDescriptions()
        {
            Assert.Equal(Color.Green, EnumType.Parse<Color>("green", ignoreCase: true));
            // Blue is not a member, so the default comes back.
            Assert.Equal(Color.Red, EnumType.Parse<Color>("Blue", @default: Color.Red));
            Assert.Equal(2, EnumType.ToInteger(Color.Green));

            Assert.Equal(ValidationState.CriticalError,
                EnumType.ParseFromDescription<ValidationState>("Error. A condition validation failed and the application can not continue."));
            Assert.Equal(ValidationState.Success, EnumType.ParseFromDescription<ValidationState>("SUCCESS", ignoreCase: true, @default: ValidationState.Error));
            Assert.Equal(Color.Red, EnumType.ParseFromDescription<Color>("de", "Rot"));
            // Green has no description, yet its name matches, so ParseFromDescription falls back
            // to names.
            Assert.Equal(Color.Green, EnumType.ParseFromDescription<Color>("de", "Green"));
        }

        [Fact]
        public void StringConverter_ParsesNumbersOrFallsBackToTheDefault()
        {
            Assert.Equal(31, StringConverter.ToByte("0x1F", style: NumberStyles.HexNumber));
            // 256 overflows a byte, so the default 7 is returned.
            Assert.Equal(7, StringConverter.ToByte("256", 7));
            Assert.Equal(-42, StringConverter.ToInt("-42"));
            Assert.Equal(1.5, StringConverter.ToDouble("1.5"));
            Assert.True(StringConverter.ToBool("TRUE"));
            // Any nonzero number counts as true, and an explicit 0 is false even with a true
            // default. Text that does not parse gives the default.
            Assert.True(StringConverter.ToBool("-3"));
            Assert.False(StringConverter.ToBool("0", true));
            Assert.True(StringConverter.ToBool("maybe", true));
            Assert.Equal(new byte[] { 0x0A, 0xFF }, StringConverter.ToByteArray("0AFF"));
            // An entry that does not parse becomes 0 instead of failing the whole array.
            Assert.Equal(new byte[] { 1, 2, 0 }, StringConverter.ToByteArray("1,2,x", ','));
            Assert.Equal(Color.Green, StringConverter.ToEnumerationEntry<Color>("Green"));
        }
    }
}
