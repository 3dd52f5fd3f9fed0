/*
 * Event arguments carrying the result just added, raised by FunctionInvocationResultCache.Insert
 * through ResultInserted.
 */
namespace Lanrotor.Protocol.Drivers
{
    public sealed class FunctionInvocationResultAddedEventArgs : System.EventArgs
    {
        public FunctionInvocationResultAddedEventArgs(FunctionInvocationResult result)
        {
            this.Result = result;
        }

        public FunctionInvocationResult Result
        {
            get;
        }
    }
}
