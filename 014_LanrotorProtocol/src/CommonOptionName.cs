/*
 * Gathers common option names as string constants, each equal to its field name.
 */
namespace Lanrotor.Protocol
{
    public class CommonOptionName
    {
        public const string Logging = "Logging";
        public const string ActiveAddress = "ActiveAddress";
    }
}
