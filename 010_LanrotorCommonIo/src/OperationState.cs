using System.Runtime.Serialization;

namespace Lanrotor.Common.Io
{
    /// <summary>
    /// Numeric values are serialized; existing ones must not change.
    /// </summary>
    [DataContract]
    public enum OperationState
    {
        // WARNING: used in serialization over network for view models
        [EnumMember]
        Valid = 0,
        [EnumMember]
        Connected = 1,
        [EnumMember]
        Disconnected = 2,
        [EnumMember]
        Idle = 3,
    }
}
