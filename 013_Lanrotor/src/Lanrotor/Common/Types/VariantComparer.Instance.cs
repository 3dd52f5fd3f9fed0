using System.Collections.Generic;

namespace Lanrotor.Common.Types
{
    public partial class VariantComparer
    {
        /// <summary>
        /// The instance form of the static Compare, so the class serves as an IComparer.
        /// </summary>
        int IComparer<Variant>.Compare(Variant x, Variant y)
        {
            return Compare(x, y);
        }
    }
}
