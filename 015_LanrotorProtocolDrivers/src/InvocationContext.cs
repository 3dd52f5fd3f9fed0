/*
 * Context for function invocations. Default is the base instance, and derived classes may add
 * data.
 */
namespace Lanrotor.Protocol.Drivers
{
    public class InvocationContext
    {
        protected InvocationContext() { }

        public static readonly InvocationContext Default = new InvocationContext();
    }
}
