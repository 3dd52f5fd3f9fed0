namespace Lanrotor.Common
{
    using System;

    /// <summary>
    /// Marks a type whose instances do not change after construction.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
    public sealed class ImmutableAttribute : Attribute
    {
    }
}
