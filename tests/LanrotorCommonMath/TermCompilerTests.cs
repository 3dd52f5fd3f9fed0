/*
 * Compiles formulas with TermCompiler and evaluates them with the variable $ bound to one value,
 * or expects TermCompileException for malformed input.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Math;
using Xunit;

namespace Tests.LanrotorCommonMath
{
    public class TermCompilerTests
    {
        private static double Run(string formula, double value)
        {
            return new TermCompiler().Compile(formula).Execute(new Dictionary<string, double> { { "$", value } });
        }

        /// <summary>
        /// The cases pin down precedence and associativity: (10-4)-3 gives 3, (2^3)^2 gives 64
        /// rather than 2^9, -$^2 is -(3^2), and log(e) gives 1.
        /// </summary>
        [Theory]
        [InlineData("(($*10)+5)", 2.5, 30.0)]
        [InlineData("(($*10)+5)", -1.0, -5.0)]
        [InlineData("(($ / 32767) * 100)", 32767.0, 100.0)]
        [InlineData("(20*log($))", Math.E, 20.0)]
        [InlineData("(2+3*$^2)", 2.0, 14.0)]
        [InlineData("(10-$-3)", 4.0, 3.0)]
        [InlineData("(2^3^$)", 2.0, 64.0)]
        [InlineData("(-$^2)", 3.0, -9.0)]
        [InlineData("(1.5e1 + sin(0) + COS(0) - .5)", 0.0, 15.5)]
        public void FormulaCompilesAndEvaluates(string formula, double value, double expected)
        {
            // Compares to 9 decimal places, which absorbs rounding from sin, log and division.
            Assert.Equal(expected, Run(formula, value), 9);
        }

        [Theory]
        [InlineData("")]
        [InlineData("(($*10)")]
        [InlineData("($*)")]
        [InlineData("($ $)")]
        [InlineData("(log $)")]
        [InlineData("($ # 2)")]
        [InlineData("(.)")]
        public void MalformedFormulaRaisesTermCompileException(string formula)
        {
            Assert.Throws<TermCompileException>(() => new TermCompiler().Compile(formula));
        }
    }
}
