using Lanrotor.Common.Types;

namespace Lanrotor.Protocol.Framework.Immediate
{
    /// <summary>
    /// Sets the value of one parameter, resolved when the handle was created.
    /// </summary>
    public interface IImmediateParameterHandle
    {
        void RequesetSetValue(Variant value);
    }
}
