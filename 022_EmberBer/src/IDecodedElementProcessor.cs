namespace Ember.Ber
{
    /// <summary>
    /// Interface abstraction for BER decoded value processing
    /// </summary>
    /// <typeparam name="TState">Processing state type</typeparam>
    public interface IDecodedElementProcessor<TState>
    {
        /// <summary>
        /// Notification that the decoder has begun processing a container at the specific tag using a 
        /// universal container type.
        /// </summary>
        /// <param name="tag">The tag of the container</param>
        /// <param name="type">The universal container type</param>
        /// <param name="state">Processor state</param>
        void EnterContainer(Tag tag, UniversalType type, TState state);

        /// <summary>
        /// Notification that the decoder has begun processing a container at the specific tag using an 
        /// application container type.
        /// </summary>
        /// <param name="tag">The tag of the container</param>
        /// <param name="type">The user container type</param>
        /// <param name="state">Processor state</param>
        void EnterContainer(Tag tag, ApplicationType type, TState state);

        /// <summary>
        /// Notification that the decoder has completed processing all elements within a container
        /// </summary>
        /// <param name="state">Processor state</param>
        void LeaveContainer(TState state);

        /// <summary>
        /// Notification that the decoder has decoded a leaf (primitive) with the specific tag and type
        /// </summary>
        /// <param name="tag">The tag of the leaf</param>
        /// <param name="type">The type of the leaf</param>
        /// <param name="value">The leaf (primitive) value decoded</param>
        /// <param name="state">Processor state</param>
        void Leaf(Tag tag, IType type, bool value, TState state);

        /// <summary>
        /// Notification that the decoder has decoded a leaf (primitive) with the specific tag and type
        /// </summary>
        /// <param name="tag">The tag of the leaf</param>
        /// <param name="type">The type of the leaf</param>
        /// <param name="value">The leaf (primitive) value decoded</param>
        /// <param name="state">Processor state</param>
        void Leaf(Tag tag, IType type, long value, TState state);

        /// <summary>
        /// Notification that the decoder has decoded a leaf (primitive) with the specific tag and type
        /// </summary>
        /// <param name="tag">The tag of the leaf</param>
        /// <param name="type">The type of the leaf</param>
        /// <param name="value">The leaf (primitive) value decoded</param>
        /// <param name="state">Processor state</param>
        void Leaf(Tag tag, IType type, double value, TState state);

        /// <summary>
        /// Notification that the decoder has decoded a leaf (primitive) with the specific tag and type
        /// </summary>
        /// <param name="tag">The tag of the leaf</param>
        /// <param name="type">The type of the leaf</param>
        /// <param name="value">The leaf (primitive) value decoded</param>
        /// <param name="state">Processor state</param>
        void Leaf(Tag tag, IType type, string value, TState state);

        /// <summary>
        /// Notification that the decoder has decoded a leaf (primitive) with the specific tag and type
        /// </summary>
        /// <param name="tag">The tag of the leaf</param>
        /// <param name="type">The type of the leaf</param>
        /// <param name="value">The leaf (primitive) value decoded</param>
        /// <param name="state">Processor state</param>
        void Leaf(Tag tag, IType type, ObjectIdentifier value, TState state);
            
        /// <summary>
        /// Notification that the decoder has decoded a leaf (primitive) with the specific tag and type
        /// </summary>
        /// <param name="tag">The tag of the leaf</param>
        /// <param name="type">The type of the leaf</param>
        /// <param name="value">The leaf (primitive) value decoded</param>
        /// <param name="state">Processor state</param>
        void Leaf(Tag tag, IType type, RelativeObjectIdentifier value, TState state);

        /// <summary>
        /// Notification that the decoder has decoded a leaf (primitive) with the specific tag and type
        /// </summary>
        /// <param name="tag">The tag of the leaf</param>
        /// <param name="type">The type of the leaf</param>
        /// <param name="value">The leaf (primitive) value decoded</param>
        /// <param name="state">Processor state</param>
        void Leaf(Tag tag, IType type, Octets value, TState state);
    }
}
