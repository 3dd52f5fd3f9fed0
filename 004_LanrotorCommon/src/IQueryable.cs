namespace Lanrotor.Common
{
    /// <summary>
    /// Represents a interface that provides an interface type discovery mechanism.
    /// </summary>
    public interface IQueryable<TBase>
    {
        /// <summary>
        /// T must be a reference type derived from TBase, so only types within the TBase family can
        /// be requested.
        /// </summary>
        T QueryInterface<T>() where T : class, TBase;
    }
}
