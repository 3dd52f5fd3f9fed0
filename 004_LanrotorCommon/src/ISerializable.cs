using System.Diagnostics.CodeAnalysis;

namespace Lanrotor.Common
{
    /// <summary>
    /// Represents a interface for a simple custom type serialization.
    /// </summary>
    public interface ISerializable<T> where T : class
    {
        /// <summary>
        /// Gets the serialization contract.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        T GetSerializationContract();

        /// <summary>
        /// Applies the serialization contract and restores the actual state.
        /// </summary>
        /// <param name="contract">The serialization contract.</param>
        void Apply(T contract);
    }
}
