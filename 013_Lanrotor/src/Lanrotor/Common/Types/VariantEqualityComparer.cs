using System;
using System.Collections.Generic;

namespace Lanrotor.Common.Types
{
    /// <summary>
    /// Equal when type and value are equal (Variant.Equals); a NaN matches a NaN of the same type.
    /// </summary>
    [Serializable]
    public class VariantEqualityComparer : IEqualityComparer<Variant>
    {
        public bool Equals(Variant x, Variant y)
        {
            return x == null ? y == null : x.Equals(y);
        }

        public int GetHashCode(Variant obj)
        {
            return obj.GetHashCode();
        }
    }
}
