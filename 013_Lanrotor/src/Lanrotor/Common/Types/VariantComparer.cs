/*
 * Orders two Variant values, returning a negative, zero or positive int. Values of the same type
 * compare by their payloads, each type with its own rule. Values of different types order by the
 * numeric value of their type.
 */
using Codec.Variants;
using Microsoft.FSharp.Collections;
using System;
using System.Collections.Generic;

namespace Lanrotor.Common.Types
{
    [System.Serializable]
    public partial class VariantComparer : IComparer<Variant>
    {
        public static int Compare(Variant x, Variant y){
            bool p = true;
            if (x.Type == y.Type)
            {
                switch (x.Type)
                {
                    case VariantType.Int32:
                        return x.AsInt32().CompareTo(y.AsInt32());

                    case VariantType.Int64:
                        return x.AsInt64().CompareTo(y.AsInt64());

                    case VariantType.Single:
                        // CompareTo maps any gap to -1, 0 or 1; a NaN operand sorts before every
                        // other value.
                        return x.AsSingle().CompareTo(y.AsSingle());

                    case VariantType.Double:
                        return x.AsDouble().CompareTo(y.AsDouble());

                    case VariantType.Bool:
                        // With p true, true maps to 1 and false to 0, so false sorts first: x
                        // false and y true gives 0 - 1 = -1.
                        int num;
                        if (x.AsBool() == p)
                        {
                            num = 1;
                        }
                        else
                        {
                            num = 0;
                        }
                        int num2;
                        if (y.AsBool() == p)
                        {
                            num2 = 1;
                        }
                        else
                        {
                            num2 = 0;
                        }
                        return (num - num2);

                    case VariantType.String:
                        // String.CompareTo compares using the current culture, not ordinally.
                        return x.AsString().CompareTo(y.AsString());

                    case VariantType.Octets:
                        {
                            byte[] firstOctets = x.AsOctets();
                            byte[] secondOctets = y.AsOctets();
                            // Bytes are compared pairwise with the given comparer, and the first
                            // non-zero result wins; if one array is a prefix of the other, the
                            // shorter sorts first.
                            return SeqModule.CompareWith<byte>(new VariantHelpers.ByteDifference(), firstOctets, secondOctets);
                        }

                    // Void values carry no payload, so any two are equal.
                    case VariantType.Void:
                        return 0;
                }
                // Reached only for a type without a case; since both types match, this yields 0.
                return (((int) x.Type) - ((int) y.Type));
            }
            // Mixed types sort by type value alone: types valued 2 and 5 give -3.
            return (((int) x.Type) - ((int) y.Type));
        }
    }
}
