using System.Runtime.Serialization;

namespace Lanrotor.Common.Timing
{
    /// <summary>
    /// Represents the game main loop frequency.
    /// </summary>
    [DataContract]
    public enum Frequency
    {
        /// <summary>
        /// Gets the 50Hz (PAL) frequency.
        /// </summary>
        [EnumMember]
        Hz50,
        /// <summary>
        /// Gets the 60Hz (NTSC) frequency.
        /// </summary>
        [EnumMember]
        Hz60
    }

    /// <summary>
    /// DataContract serializes enum members by name, so renaming Default or Exact breaks stored
    /// data.
    /// </summary>
    [DataContract]
    public enum PredictMode
    {
        [EnumMember]
        Default,
        [EnumMember]
        Exact
    }
}
