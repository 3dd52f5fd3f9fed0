namespace Ember.Dtd.Glow
{
    /// <summary>
    /// The type of a parameter value; the values are those of the GLOW DTD.
    /// </summary>
    public enum ParameterType
    {
        Null = 0,
        Integer = 1,
        Real = 2,
        String = 3,
        Boolean = 4,
        Trigger = 5,
        Enum = 6,
        Octets = 7,

        /// <summary>
        /// Another name for <see cref="Enum"/>.
        /// </summary>
        Enumeration = Enum
    }
}
