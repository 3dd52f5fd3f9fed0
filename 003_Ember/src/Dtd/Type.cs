namespace Ember.Dtd
{
    /// <summary>
    /// The document type definition carried in a framed message.
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// No specific DTD.
        /// </summary>
        Universal = 0,

        /// <summary>
        /// The Glow DTD; 0x01 on the wire.
        /// </summary>
        Glow = 1
    }
}
