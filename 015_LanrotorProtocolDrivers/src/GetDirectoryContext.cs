/*
 * Placeholder context for directory requests; the private constructor leaves Default as the only
 * instance.
 */
namespace Lanrotor.Protocol.Drivers
{
    public sealed class GetDirectoryContext
    {
        private GetDirectoryContext()
        {
        }

        public static readonly GetDirectoryContext Default = new GetDirectoryContext();
    }
}
