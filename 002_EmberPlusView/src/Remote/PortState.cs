/*
 * Enumerates port states; Closed is explicitly zero, so default(PortState) is Closed.
 */
namespace EmberPlusView.Remote
{
    #region Enumerations

    enum PortState
    {
        Closed = 0,

        Connecting,

        Connected,

        Valid,

        Disconnected,

        Error
    }

    #endregion Enumerations
}
