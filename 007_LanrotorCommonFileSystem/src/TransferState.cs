/*
 * The states of a transfer job: running, or finished as completed or aborted.
 */
namespace Lanrotor.Common.FileSystem
{
    public enum TransferState
    {
        Running,
        Completed,
        Aborted
    }
}
