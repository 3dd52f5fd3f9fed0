namespace Ember.Dtd
{
    /// <summary>
    /// Exposes the root decoded by a reader.
    /// </summary>
    /// <typeparam name="T">The root type.</typeparam>
    public interface IReader<T>
    {
        /// <summary>
        /// Gets the decoded root, or <see langword="null"/> if no root is ready.
        /// </summary>
        T Root { get; }
    }
}
