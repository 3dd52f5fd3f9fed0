/*
 * Grades a validation outcome by severity, from success through a recoverable error to a critical
 * one; each member's Description text names its grade.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Lanrotor.Common.Validation
{
    [DataContract]
    public enum ValidationState
    {
        [Description("Success")]
        [EnumMember]
        Success,
        [Description("Error. A condition validation failed, but the application may run.")]
        [EnumMember]
        Error,
        [Description("Error. A condition validation failed and the application can not continue.")]
        [EnumMember]
        CriticalError
    }
}
