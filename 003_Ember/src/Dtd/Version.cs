namespace Ember.Dtd
{
    /// <summary>
    /// The major and minor version of a document type definition.
    /// </summary>
    public struct Version
    {
        public Version(int major, int minor)
        {
            Major = major;
            Minor = minor;
        }

        /// <summary>
        /// Gets the major version number.
        /// </summary>
        public int Major { get; }

        /// <summary>
        /// Gets the minor version number.
        /// </summary>
        public int Minor { get; }
    }
}
