using Ember.Ber;

namespace Ember.Dtd.Glow
{
    /// <summary>
    /// A GLOW type that writes itself to an <see cref="Encoder"/> under a given outer tag.
    /// </summary>
    public interface IEncodable
    {
        /// <summary>
        /// Encodes this instance into <paramref name="output"/>, tagged with <paramref name="outerTag"/>.
        /// </summary>
        void Encode(Encoder output, Tag outerTag);
    }
}
