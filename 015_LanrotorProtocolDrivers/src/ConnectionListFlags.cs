namespace Lanrotor.Protocol.Drivers
{
    using System;


    /// <summary>
    /// A flags enum, so later values should be distinct bits. Default 0 means no bits are set.
    /// </summary>
    [Flags]
    public enum ConnectionListFlags
    {
        /// <summary>
        /// No special handling.
        /// </summary>
        Default = 0
    }
}
