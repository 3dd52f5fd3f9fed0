namespace Ember.Ber
{
    /// <summary>
    /// General encodable type.
    /// </summary>
    public interface IType
    {
        /// <summary>
        /// Gets tag applied to this element
        /// </summary>
        Tag Tag { get; }
    }
}
