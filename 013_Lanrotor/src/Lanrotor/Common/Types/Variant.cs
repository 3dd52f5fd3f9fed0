using System;
using System.Runtime.Serialization;
using Microsoft.FSharp.Core;

namespace Lanrotor.Common.Types
{
    /// <summary>
    /// The numeric values are part of the data contract, so reordering or renumbering members
    /// changes what serialized data means.
    /// </summary>
    [Serializable]
    [DataContract]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum VariantType
    {
        [EnumMember]
        Int32 = 0,
        [EnumMember]
        Int64 = 1,
        [EnumMember]
        Single = 2,
        [EnumMember]
        Double = 3,
        [EnumMember]
        Bool = 4,
        [EnumMember]
        String = 5,
        [EnumMember]
        Octets = 6,
        /// <summary>
        /// Void is the last tag; a variant of this kind carries no payload.
        /// </summary>
        [EnumMember]
        Void = 7
    }

    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum VariantComparisonType
    {
        /// <summary>
        /// Value 2 is unused, so casting 2 to this type gives an unnamed value that matches no
        /// member.
        /// </summary>
        Exact                     = 0,
        ExactWithIgnoreCase       = 1,
        AsString                  = 3,
        AsStringWithIgnoreCase    = 4
    }
}
