namespace Ember.Ber
{
    /// <summary>
    /// Tagging mode
    /// </summary>
    public enum Tagging
    {
        /// <summary>
        /// Explicit tagging
        /// </summary>
        Explicit,

        /// <summary>
        /// Implicit tagging
        /// </summary>
        Implicit
    }
}
