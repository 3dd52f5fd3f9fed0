/*
 * Stores the payload of a Variant as a closed set of nested classes, in the shape of an F#
 * discriminated union. Each case holds one readonly item and passes its VariantType to the base
 * constructor, so code can switch on Tag and then cast to the matching case to reach item. Every
 * case carries [Serializable] as well, because that attribute is not inherited from the base
 * class.
 */
using System;
using Lanrotor.Common.Types;
using Microsoft.FSharp.Core;

namespace Codec.Variants
{
    /// <summary>
    /// The payload of a Variant: one case per VariantType, with Tag equal to the numeric value of
    /// that VariantType (Int32 0 ... Void 7).
    /// </summary>
    [Serializable]
    internal abstract class VariantUnion
    {
        /// <summary>
        /// Set once in the constructor, and Tag returns it unchanged. It is the only thing the
        /// cases share.
        /// </summary>
        internal readonly int _tag;

        /// <summary>
        /// The constructor is internal, so only the nested cases below create instances and the set
        /// of tags stays fixed.
        /// </summary>
        internal VariantUnion(int tag)
        {
            this._tag = tag;
        }

        internal int Tag
        {
            get
            {
                return this._tag;
            }
        }

        [Serializable]
        internal sealed class Int32 : VariantUnion
        {
            internal readonly int item;

            internal Int32(int item) : base((int)VariantType.Int32)
            {
                this.item = item;
            }
        }

        [Serializable]
        internal sealed class Int64 : VariantUnion
        {
            internal readonly long item;

            internal Int64(long item) : base((int)VariantType.Int64)
            {
                this.item = item;
            }
        }

        [Serializable]
        internal sealed class Single : VariantUnion
        {
            internal readonly float item;

            internal Single(float item) : base((int)VariantType.Single)
            {
                this.item = item;
            }
        }

        [Serializable]
        internal sealed class Double : VariantUnion
        {
            internal readonly double item;

            internal Double(double item) : base((int)VariantType.Double)
            {
                this.item = item;
            }
        }

        [Serializable]
        internal sealed class Bool : VariantUnion
        {
            internal readonly bool item;

            internal Bool(bool item) : base((int)VariantType.Bool)
            {
                this.item = item;
            }
        }

        [Serializable]
        internal sealed class String : VariantUnion
        {
            /// <summary>
            /// The string is stored as given, with no null check.
            /// </summary>
            internal readonly string item;

            internal String(string item) : base((int)VariantType.String)
            {
                this.item = item;
            }
        }

        [Serializable]
        internal sealed class Octets : VariantUnion
        {
            /// <summary>
            /// Only the array reference is stored, so later changes to the caller's array show
            /// through item.
            /// </summary>
            internal readonly byte[] item;

            internal Octets(byte[] item) : base((int)VariantType.Octets)
            {
                this.item = item;
            }
        }

        /// <summary>
        /// The F# unit value is null, so item is always null.
        /// </summary>
        [Serializable]
        internal sealed class Void : VariantUnion
        {
            internal readonly Unit item;

            internal Void() : base((int)VariantType.Void)
            {
                this.item = null;
            }
        }
    }
}
