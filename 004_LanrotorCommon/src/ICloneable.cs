namespace Lanrotor.Common
{
    /// <summary>
    /// Represents a shallow copy operation.
    /// </summary>
    public interface ICloneable<T>
    {
        /// <summary>
        /// Clones the <see cref="T"/>, creating a new instance that is a copy of the current the instance.
        /// </summary>
        T Clone();
    }
}
