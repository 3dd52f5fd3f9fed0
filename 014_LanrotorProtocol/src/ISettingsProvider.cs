/*
 * Exposes the writable ISettings of an owner such as IProtocol.
 */
namespace Lanrotor.Protocol
{
    public interface ISettingsProvider
    {
        ISettings Settings {get;}
    }
}
