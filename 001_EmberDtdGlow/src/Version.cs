namespace Ember.Dtd.Glow
{
    /// <summary>
    /// Contains version information for the supported version of GLOW.
    /// </summary>
    public struct Version
    {
        /// <summary>
        /// Gets the major version number.
        /// </summary>
        public const int Major = 2;

        /// <summary>
        /// Gets the minor version number.
        /// </summary>
        public const int Minor = 40;

        /// <summary>
        /// The default <see cref="T:Ember.Dtd.Version"/>.
        /// </summary>
        public static readonly Dtd.Version Default = new Dtd.Version(Major, Minor);
    }
}
