/*
 * Supplies the pieces Variant delegates to: two lazily generated byte sequences (hex text to
 * bytes, a flag to one byte), small function objects for folds and tests over byte arrays, a
 * hex-digit decoder, and tag-switched comparison, hashing and equality over VariantUnion. Each
 * sequence class keeps its position in its own fields and is driven by F# Seq functions, which
 * call GenerateNext until it returns 0. GetFreshEnumerator gives each enumeration a new instance
 * at state 0, so two enumerations never share a cursor. The comparison and equality methods cast
 * both arguments to the case chosen by the first argument's tag, so callers must pass two values
 * of the same case; Variant checks the tags before calling them. The static methods keep no state
 * between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Lanrotor.Common.Types;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Operators = Microsoft.FSharp.Core.Operators;

namespace Codec.Variants
{
    internal static class VariantHelpers
    {
        /// <summary>
        /// Lazy sequence of bytes read from hex text, two characters per byte. StateStep 0 means
        /// not started, 1 means the index enumerator was just created, 2 means a byte has just been
        /// produced, and 3 means finished with the enumerator released.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class HexOctetSequence : GeneratedSequenceBase<byte>
        {
            /// <summary>
            /// Source text. It is only read here, and GetFreshEnumerator passes it on to each new
            /// instance.
            /// </summary>
            public string arrayAsString;

            /// <summary>
            /// Index of the character pair behind the byte last produced; byte k comes from
            /// characters 2k and 2k+1.
            /// </summary>
            public int ItemIndex;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public IEnumerator<int> @enum;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int StateStep;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public byte current;

            /// <summary>
            /// Callers start with index 0, a null enumerator, step 0 and byte 0, as
            /// Variant.AsOctets and GetFreshEnumerator do.
            /// </summary>
            public HexOctetSequence(string arrayAsString, int i, IEnumerator<int> @enum, int pc, byte current)
            {
                this.arrayAsString = arrayAsString;
                this.ItemIndex = i;
                this.@enum = @enum;
                this.StateStep = pc;
                this.current = current;
            }

            /// <summary>
            /// Returns 1 with the new byte in current, or 0 at the end with current cleared. The
            /// next argument is never assigned.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<byte> next)
            {
                // Already finished, so further calls keep returning 0 and touch nothing.
                if (StateStep == 3)
                {
                    current = 0;
                    return 0;
                }

                if (StateStep != 1)
                {
                    if (StateStep == 2)
                    {
                        // Resuming after a yield. The reset index is replaced by the next MoveNext
                        // value before it is read.
                        ItemIndex = 0;
                    }
                    else
                    {
                        // Pair indexes run from 0 to Length/2-1. "0aFF" gives 0 and 1, and
                        // odd-length "abc" gives only 0, so the trailing 'c' is dropped. Length 0
                        // or 1 gives an end of -1 and an empty range, which yields no bytes.
                        @enum = Operators.OperatorIntrinsics.RangeInt32(0, 1, arrayAsString.Length / 2 - 1).GetEnumerator();
                        StateStep = 1;
                    }

                    if (@enum.MoveNext())
                    {
                        this.ItemIndex = @enum.Current;
                        StateStep = 2;
                        // Worked example for "0aFF": index 0 reads '0' and 'a' and gives 0<<4 | 10
                        // = 10, and index 1 reads 'F' and 'F' and gives 15<<4 | 15 = 255.
                        char highDigit = arrayAsString[ItemIndex * 2 + 0];
                        char lowDigit = arrayAsString[ItemIndex * 2 + 1];
                        current = (byte)(VariantHelpers.HexDigitValue(highDigit) << 4 | VariantHelpers.HexDigitValue(lowDigit));
                        return 1;
                    }
                }

                // The range is exhausted. The state is marked done before the enumerator is
                // disposed, so CheckClose and Close see nothing left to release.
                StateStep = 3;
                LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(@enum);
                @enum = null;
                StateStep = 3;

                current = 0;
                return 0;
            }

            /// <summary>
            /// Runs when an enumeration stops early. It disposes the index enumerator unless
            /// enumeration never started (state 0). The state becomes 3 before Dispose, so a
            /// throwing Dispose still ends the loop. The caught exception is unwrapped from
            /// RuntimeWrappedException, which carries non-Exception throw objects, and is rethrown
            /// after the loop.
            /// </summary>
            public override void Close()
            {
                Exception ex = null;

                while (StateStep != 3)
                {
                    try
                    {
                        if (StateStep != 0)
                        {
                            StateStep = 3;

                            LanguagePrimitives.IntrinsicFunctions.Dispose<IEnumerator<int>>(@enum);
                        }

                        StateStep = 3;

                        current = 0;
                    }
                    catch (Exception caught)
                    {
                        object unwrapped = ((caught is RuntimeWrappedException) ? ((RuntimeWrappedException)caught).WrappedException : caught);
                        Exception unwrappedException = (Exception)unwrapped;
                        ex = unwrappedException;
                    }
                }

                if (ex != null)
                {
                    throw ex;
                }
            }

            /// <summary>
            /// True only in states 1 and 2, where an index enumerator may still be live, so Close
            /// has something to dispose.
            /// </summary>
            public override bool CheckClose
            {
                get
                {
                    switch (StateStep)
                    {
                        case 0:
                        case 3:
                            return false;
                        default:
                            return true;
                    }
                }
            }

            /// <summary>
            /// The byte from the most recent GenerateNext that returned 1, or 0 after the end.
            /// </summary>
            public override byte LastGenerated
            {
                [DebuggerNonUserCode]
                get
                {
                    return current;
                }
            }

            /// <summary>
            /// A new instance at state 0 sharing only the text, so each enumeration restarts at the
            /// first pair and owns its own index enumerator.
            /// </summary>
            [DebuggerNonUserCode]
            public override IEnumerator<byte> GetFreshEnumerator()
            {
                return new VariantHelpers.HexOctetSequence(arrayAsString, 0, null, 0, 0);
            }
        }

        /// <summary>
        /// Predicate used with ArrayModule.Exists in Variant.AsBool. Octets count as true once any
        /// byte is non-zero, and an empty array gives false.
        /// </summary>
        [Serializable]
        internal sealed class NonZeroTest : FSharpFunc<byte, bool>
        {
            [DebuggerNonUserCode]
            internal NonZeroTest()
            {
            }

            public override bool Invoke(byte b)
            {
                return b != 0;
            }
        }

        /// <summary>
        /// One-element sequence: byte 1 for true, byte 0 for false. StateStep 0 means not started,
        /// 1 or 2 means the byte was yielded, and 3 means done.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
        [SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class BoolOctetSequence : GeneratedSequenceBase<byte>
        {
            public bool value;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int StateStep;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public byte current;

            public BoolOctetSequence(bool value, int pc, byte current)
            {
                this.value = value;
                this.StateStep = pc;
                this.current = current;
            }

            /// <summary>
            /// The first call yields the single byte. The second call moves state 1 or 2 to 3 and
            /// returns 0, and any later call returns 0 at once.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<byte> next)
            {
                bool expected = true;
                switch (StateStep)
                {
                    case 1:
                    case 2:
                        StateStep = 3;
                        break;

                    case 3:
                        break;

                    default:
                        // Not(value != true) is the same as value == true.
                        if (Operators.Not(value != expected))
                        {
                            StateStep = 1;
                            current = 1;
                            return 1;
                        }
                        StateStep = 2;
                        current = 0;
                        return 1;
                }

                current = 0;
                return 0;
            }

            /// <summary>
            /// No enumerator is held, so Close only marks the sequence done, and CheckClose is
            /// always false.
            /// </summary>
            public override void Close()
            {
                StateStep = 3;
            }

            public override bool CheckClose
            {
                get
                {
                    return false;
                }
            }

            public override byte LastGenerated
            {
                [DebuggerNonUserCode]
                get
                {
                    return current;
                }
            }

            [DebuggerNonUserCode]
            public override IEnumerator<byte> GetFreshEnumerator()
            {
                // A new instance at state 0, so each enumeration yields the byte again.
                return new VariantHelpers.BoolOctetSequence(value, 0, 0);
            }
        }

        /// <summary>
        /// Fold step that adds a byte to a running int total. Variant.AsInt32 folds from 0, so [10,
        /// 255] gives 265 and an empty array gives 0. The total passes int.MaxValue only after more
        /// than 8.4 million bytes of 255.
        /// </summary>
        [Serializable]
        internal sealed class IntByteAdder : OptimizedClosures.FSharpFunc<int, byte, int>
        {
            [DebuggerNonUserCode]
            internal IntByteAdder()
            {
            }

            public override int Invoke(int i, byte o)
            {
                return i + o;
            }
        }

        /// <summary>
        /// Both bytes are promoted to int before subtracting, so the result lies in -255..255 and
        /// does not wrap: 3 - 10 gives -7.
        /// </summary>
        [Serializable]
        internal sealed class ByteDifference : OptimizedClosures.FSharpFunc<byte, byte, int>
        {
            [DebuggerNonUserCode]
            internal ByteDifference()
            {
            }

            public override int Invoke(byte a, byte b)
            {
                return a - b;
            }
        }

        /// <summary>
        /// Same computation as ByteDifference: an int difference in -255..255.
        /// </summary>
        [Serializable]
        internal sealed class ByteDelta : OptimizedClosures.FSharpFunc<byte, byte, int>
        {
            [DebuggerNonUserCode]
            internal ByteDelta()
            {
            }

            public override int Invoke(byte a, byte b)
            {
                return a - b;
            }
        }

        /// <summary>
        /// Maps a hex digit of either case to 0..15. '0' and every character that is not a hex
        /// digit, such as 'x' or a space, fall to the default and give 0, so malformed text still
        /// decodes without an error.
        /// </summary>
        internal static int HexDigitValue(char i)
        {
            switch (i)
            {
                case '1':
                    return 1;
                case '2':
                    return 2;
                case '3':
                    return 3;
                case '4':
                    return 4;
                case '5':
                    return 5;
                case '6':
                    return 6;
                case '7':
                    return 7;
                case '8':
                    return 8;
                case '9':
                    return 9;
                case 'A':
                case 'a':
                    return 10;
                case 'B':
                case 'b':
                    return 11;
                case 'C':
                case 'c':
                    return 12;
                case 'D':
                case 'd':
                    return 13;
                case 'E':
                case 'e':
                    return 14;
                case 'F':
                case 'f':
                    return 15;
                default:
                    return 0;
            }
        }

        internal static int CompareVariants(VariantUnion @this, VariantUnion obj, Unit unused)
        {
            switch (@this.Tag)
            {
                case 1:
                {
                    VariantUnion.Int64 leftInt64 = (VariantUnion.Int64)@this;
                    VariantUnion.Int64 rightInt64 = (VariantUnion.Int64)obj;
                    long leftValue = leftInt64.item;
                    long rightValue = rightInt64.item;
                    if (leftValue < rightValue)
                    {
                        return -1;
                    }
                    return leftValue > rightValue ? 1 : 0;
                }
                case 2:
                {
                    // For floats, <, > and == settle every pair of ordinary values. Only a NaN on
                    // either side reaches the generic comparer.
                    IComparer comparer = LanguagePrimitives.GenericComparer;
                    float leftValue = ((VariantUnion.Single)@this).item;
                    float rightValue = ((VariantUnion.Single)obj).item;
                    if (leftValue < rightValue)
                    {
                        return -1;
                    }
                    if (leftValue > rightValue)
                    {
                        return 1;
                    }
                    if (leftValue == rightValue)
                    {
                        return 0;
                    }
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comparer, leftValue, rightValue);
                }
                case 3:
                {
                    // Same scheme as the float case: a NaN on either side is the only pair that
                    // reaches the generic comparer.
                    IComparer comparer = LanguagePrimitives.GenericComparer;
                    double leftValue = ((VariantUnion.Double)@this).item;
                    double rightValue = ((VariantUnion.Double)obj).item;
                    if (leftValue < rightValue)
                    {
                        return -1;
                    }
                    if (leftValue > rightValue)
                    {
                        return 1;
                    }
                    if (leftValue == rightValue)
                    {
                        return 0;
                    }
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comparer, leftValue, rightValue);
                }
                case 4:
                {
                    VariantUnion.Bool leftBool = (VariantUnion.Bool)@this;
                    VariantUnion.Bool rightBool = (VariantUnion.Bool)obj;
                    bool leftValue = leftBool.item;
                    bool rightValue = rightBool.item;
                    // Flags compare as 0 and 1, so false orders before true.
                    if ((leftValue ? 1 : 0) < (rightValue ? 1 : 0))
                    {
                        return -1;
                    }
                    return (leftValue ? 1 : 0) > (rightValue ? 1 : 0) ? 1 : 0;
                }
                case 5:
                {
                    VariantUnion.String leftString = (VariantUnion.String)@this;
                    VariantUnion.String rightString = (VariantUnion.String)obj;
                    // Ordinal comparison by character code, so "B" sorts before "a" and culture
                    // plays no part.
                    return string.CompareOrdinal(leftString.item, rightString.item);
                }
                case 6:
                {
                    VariantUnion.Octets leftOctets = (VariantUnion.Octets)@this;
                    VariantUnion.Octets rightOctets = (VariantUnion.Octets)obj;
                    IComparer comparer = LanguagePrimitives.GenericComparer;
                    // Byte arrays are handed whole to F# generic comparison through
                    // GenericComparer.
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(comparer, leftOctets.item, rightOctets.item);
                }
                case 7:
                {
                    VariantUnion.Void leftVoid = (VariantUnion.Void)@this;
                    VariantUnion.Void rightVoid = (VariantUnion.Void)obj;
                    IComparer comparer = LanguagePrimitives.GenericComparer;
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Unit>(comparer, leftVoid.item, rightVoid.item);
                }
            }
            // Tag 0 matches no case above and lands here as Int32, matching Variant.Type's mapping
            // of 0 to VariantType.Int32.
            VariantUnion.Int32 leftInt32 = (VariantUnion.Int32)@this;
            VariantUnion.Int32 rightInt32 = (VariantUnion.Int32)obj;
            int leftInt32Value = leftInt32.item;
            int rightInt32Value = rightInt32.item;
            if (leftInt32Value < rightInt32Value)
            {
                return -1;
            }
            return leftInt32Value > rightInt32Value ? 1 : 0;
        }

        internal static int CompareVariantsWith(IComparer comp, VariantUnion @this, VariantUnion objTemp, Unit unused)
        {
            switch (@this.Tag)
            {
                case 1:
                {
                    VariantUnion.Int64 leftInt64 = (VariantUnion.Int64)@this;
                    VariantUnion.Int64 rightInt64 = (VariantUnion.Int64)objTemp;
                    long leftValue = leftInt64.item;
                    long rightValue = rightInt64.item;
                    if (leftValue < rightValue)
                    {
                        return -1;
                    }
                    return leftValue > rightValue ? 1 : 0;
                }
                case 2:
                {
                    VariantUnion.Single leftSingle = (VariantUnion.Single)@this;
                    VariantUnion.Single rightSingle = (VariantUnion.Single)objTemp;
                    float leftValue = leftSingle.item;
                    float rightValue = rightSingle.item;
                    if (leftValue < rightValue)
                    {
                        return -1;
                    }
                    if (leftValue > rightValue)
                    {
                        return 1;
                    }
                    if (leftValue == rightValue)
                    {
                        return 0;
                    }
                    // Reached only when a NaN is on either side; comp decides the order.
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<float>(comp, leftValue, rightValue);
                }
                case 3:
                {
                    VariantUnion.Double leftDouble = (VariantUnion.Double)@this;
                    VariantUnion.Double rightDouble = (VariantUnion.Double)objTemp;
                    double leftValue = leftDouble.item;
                    double rightValue = rightDouble.item;
                    if (leftValue < rightValue)
                    {
                        return -1;
                    }
                    if (leftValue > rightValue)
                    {
                        return 1;
                    }
                    if (leftValue == rightValue)
                    {
                        return 0;
                    }
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, leftValue, rightValue);
                }
                case 4:
                {
                    VariantUnion.Bool leftBool = (VariantUnion.Bool)@this;
                    VariantUnion.Bool rightBool = (VariantUnion.Bool)objTemp;
                    bool leftValue = leftBool.item;
                    bool rightValue = rightBool.item;
                    if ((leftValue ? 1 : 0) < (rightValue ? 1 : 0))
                    {
                        return -1;
                    }
                    return (leftValue ? 1 : 0) > (rightValue ? 1 : 0) ? 1 : 0;
                }
                case 5:
                {
                    VariantUnion.String leftString = (VariantUnion.String)@this;
                    VariantUnion.String rightString = (VariantUnion.String)objTemp;
                    return string.CompareOrdinal(leftString.item, rightString.item);
                }
                case 6:
                {
                    VariantUnion.Octets leftOctets = (VariantUnion.Octets)@this;
                    VariantUnion.Octets rightOctets = (VariantUnion.Octets)objTemp;
                    // The array order comes from comp, so the same pair can order differently
                    // under different comparers.
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<byte[]>(comp, leftOctets.item, rightOctets.item);
                }
                case 7:
                {
                    VariantUnion.Void leftVoid = (VariantUnion.Void)@this;
                    VariantUnion.Void rightVoid = (VariantUnion.Void)objTemp;
                    return LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<Unit>(comp, leftVoid.item, rightVoid.item);
                }
            }
            VariantUnion.Int32 leftInt32 = (VariantUnion.Int32)@this;
            VariantUnion.Int32 rightInt32 = (VariantUnion.Int32)objTemp;
            int leftInt32Value = leftInt32.item;
            int rightInt32Value = rightInt32.item;
            if (leftInt32Value < rightInt32Value)
            {
                return -1;
            }
            return leftInt32Value > rightInt32Value ? 1 : 0;
        }

        /// <summary>
        /// Every case computes -1640531527 + (payload hash + (tag&lt;&lt;6) + (tag&gt;&gt;2)) with
        /// the case tag 0..7, so equal payloads in different cases usually hash apart. For example,
        /// Int32 5 has tag 0 and gives -1640531527 + 5 = -1640531522. Bool true has tag 4, giving
        /// 256 + 1 = 257, plus 1, which is -1640531269.
        /// </summary>
        internal static int GetVariantHashCode(IEqualityComparer comp, VariantUnion @this, Unit unused)
        {
            int hash = 0;
            switch (@this.Tag)
            {
                case 1:
                {
                    VariantUnion.Int64 int64 = (VariantUnion.Int64)@this;
                    hash = 1;
                    // Int64 folds its high 32 bits into the low ones with XOR: 1L<<32 gives 0 ^ 1
                    // = 1, the same payload hash as 1L.
                    hash = -1640531527 + (((int)int64.item ^ (int)(int64.item >> 32)) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                case 2:
                {
                    VariantUnion.Single f = (VariantUnion.Single)@this;
                    hash = 2;
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<float>(comp, f.item) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                case 3:
                {
                    VariantUnion.Double d = (VariantUnion.Double)@this;
                    hash = 3;
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, d.item) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                case 4:
                {
                    VariantUnion.Bool @bool = (VariantUnion.Bool)@this;
                    hash = 4;
                    hash = -1640531527 + (((!@bool.item) ? 0 : 1) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                case 5:
                {
                    VariantUnion.String @string = (VariantUnion.String)@this;
                    hash = 5;
                    string item = @string.item;
                    // A null string hashes as 0 instead of throwing.
                    hash = -1640531527 + (((item != null) ? item.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                case 6:
                {
                    VariantUnion.Octets octets = (VariantUnion.Octets)@this;
                    hash = 6;
                    // The array hash comes from comp, so it is only consistent with equality
                    // decided by that same comparer.
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<byte[]>(comp, octets.item) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
                case 7:
                {
                    VariantUnion.Void @void = (VariantUnion.Void)@this;
                    hash = 7;
                    hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Unit>(comp, @void.item) + ((hash << 6) + (hash >> 2)));
                    return hash;
                }
            }
            // Tag 0, the Int32 case: both shifts of 0 are 0, so the hash is the constant plus the
            // value.
            VariantUnion.Int32 int32 = (VariantUnion.Int32)@this;
            hash = 0;
            hash = -1640531527 + (int32.item + ((hash << 6) + (hash >> 2)));
            return hash;
        }

        /// <summary>
        /// Equality for two values of the same case. Floats use plain ==, so here a NaN payload
        /// never equals itself, unlike in VariantsEqual. Octets and void go through comp.
        /// </summary>
        internal static bool VariantsEqualWith(VariantUnion @this, VariantUnion that, IEqualityComparer comp, Unit unused)
        {
            switch (@this.Tag)
            {
                case 1:
                {
                    VariantUnion.Int64 leftInt64 = (VariantUnion.Int64)@this;
                    VariantUnion.Int64 rightInt64 = (VariantUnion.Int64)that;
                    return leftInt64.item == rightInt64.item;
                }
                case 2:
                {
                    VariantUnion.Single leftSingle = (VariantUnion.Single)@this;
                    VariantUnion.Single rightSingle = (VariantUnion.Single)that;
                    return leftSingle.item == rightSingle.item;
                }
                case 3:
                {
                    VariantUnion.Double leftDouble = (VariantUnion.Double)@this;
                    VariantUnion.Double rightDouble = (VariantUnion.Double)that;
                    return leftDouble.item == rightDouble.item;
                }
                case 4:
                {
                    VariantUnion.Bool leftBool = (VariantUnion.Bool)@this;
                    VariantUnion.Bool rightBool = (VariantUnion.Bool)that;
                    return leftBool.item == rightBool.item;
                }
                case 5:
                {
                    VariantUnion.String leftString = (VariantUnion.String)@this;
                    VariantUnion.String rightString = (VariantUnion.String)that;
                    // Static string.Equals is ordinal and case-sensitive, and two nulls are equal.
                    return string.Equals(leftString.item, rightString.item);
                }
                case 6:
                {
                    VariantUnion.Octets leftOctets = (VariantUnion.Octets)@this;
                    VariantUnion.Octets rightOctets = (VariantUnion.Octets)that;
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<byte[]>(comp, leftOctets.item, rightOctets.item);
                }
                case 7:
                {
                    VariantUnion.Void leftVoid = (VariantUnion.Void)@this;
                    VariantUnion.Void rightVoid = (VariantUnion.Void)that;
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Unit>(comp, leftVoid.item, rightVoid.item);
                }
            }
            VariantUnion.Int32 leftInt32 = (VariantUnion.Int32)@this;
            VariantUnion.Int32 rightInt32 = (VariantUnion.Int32)that;
            return leftInt32.item == rightInt32.item;
        }

        /// <summary>
        /// Used by Variant.Equals after its tag check, so both arguments are always the same case
        /// there.
        /// </summary>
        internal static bool VariantsEqual(VariantUnion @this, VariantUnion obj, Unit unused)
        {
            switch (@this.Tag)
            {
                case 1:
                {
                    VariantUnion.Int64 leftInt64 = (VariantUnion.Int64)@this;
                    VariantUnion.Int64 rightInt64 = (VariantUnion.Int64)obj;
                    return leftInt64.item == rightInt64.item;
                }
                case 2:
                {
                    VariantUnion.Single leftSingle = (VariantUnion.Single)@this;
                    VariantUnion.Single rightSingle = (VariantUnion.Single)obj;
                    float leftValue = leftSingle.item;
                    float rightValue = rightSingle.item;
                    bool bothNaN;
                    // Two NaNs count as equal, which keeps a NaN variant equal to itself. A NaN
                    // against a number falls through to ==, which gives false.
                    if (float.IsNaN(leftValue))
                    {
                        bothNaN = float.IsNaN(rightValue);
                    }
                    else
                    {
                        bothNaN = false;
                    }
                    bool result;
                    if (bothNaN)
                    {
                        result = true;
                    }
                    else
                    {
                        result = (leftValue == rightValue);
                    }
                    return result;
                }
                case 3:
                {
                    VariantUnion.Double leftDouble = (VariantUnion.Double)@this;
                    VariantUnion.Double rightDouble = (VariantUnion.Double)obj;
                    double leftValue = leftDouble.item;
                    double rightValue = rightDouble.item;
                    bool bothNaN;
                    if (double.IsNaN(leftValue))
                    {
                        bothNaN = double.IsNaN(rightValue);
                    }
                    else
                    {
                        bothNaN = false;
                    }
                    bool result;
                    if (bothNaN)
                    {
                        result = true;
                    }
                    else
                    {
                        result = (leftValue == rightValue);
                    }
                    return result;
                }
                case 4:
                {
                    VariantUnion.Bool leftBool = (VariantUnion.Bool)@this;
                    VariantUnion.Bool rightBool = (VariantUnion.Bool)obj;
                    return leftBool.item == rightBool.item;
                }
                case 5:
                {
                    VariantUnion.String leftString = (VariantUnion.String)@this;
                    VariantUnion.String rightString = (VariantUnion.String)obj;
                    return string.Equals(leftString.item, rightString.item);
                }
                case 6:
                {
                    VariantUnion.Octets leftOctets = (VariantUnion.Octets)@this;
                    VariantUnion.Octets rightOctets = (VariantUnion.Octets)obj;
                    // F# generic equality compares arrays element by element, so two distinct
                    // arrays holding the same bytes are equal.
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<byte[]>(leftOctets.item, rightOctets.item);
                }
                case 7:
                {
                    VariantUnion.Void leftVoid = (VariantUnion.Void)@this;
                    VariantUnion.Void rightVoid = (VariantUnion.Void)obj;
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Unit>(leftVoid.item, rightVoid.item);
                }
            }
            VariantUnion.Int32 leftInt32 = (VariantUnion.Int32)@this;
            VariantUnion.Int32 rightInt32 = (VariantUnion.Int32)obj;
            return leftInt32.item == rightInt32.item;
        }
    }
}
