/*
 * Event arguments naming the root node whose dirty state changed.
 */
namespace Lanrotor.Protocol.Drivers
{
    public sealed class DirtyStateChangedEventArgs : System.EventArgs
    {
        public DirtyStateChangedEventArgs(IRootNode node)
        {
            this.Node = node;
        }

        public IRootNode Node
        {
            get;
        }
    }
}
