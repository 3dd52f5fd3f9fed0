using System;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Collections
{
    /// <summary>
    /// Defines flags for the tree operation. The flags can modify expectations.
    /// </summary>
    [Flags]
    public enum OrderedTreeFlags
    {
        /// <summary>
        /// No special flag.
        /// </summary>
        None = 0,
        /// <summary>
        /// Throws an exception when no value is set.
        /// </summary>
        BreakWhenNoValueIsSet = 1
    }
}
