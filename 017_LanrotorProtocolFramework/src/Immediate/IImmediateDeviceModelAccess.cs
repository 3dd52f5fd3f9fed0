using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Immediate
{
    /// <summary>
    /// A driver that hands out handles which set parameter values without a model lookup per call.
    /// </summary>
    public interface IImmediateDeviceModelAccess : IProtocol
    {
        IImmediateParameterHandle CreateImmediateParameterHandle(ObjectIdentifier identifier);
    }
}
