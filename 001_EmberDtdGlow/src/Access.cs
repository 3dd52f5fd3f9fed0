namespace Ember.Dtd.Glow
{
    /// <summary>
    /// The access to a parameter value; the values are those of the GLOW DTD.
    /// </summary>
    public enum Access
    {
        None = 0,
        Read = 1,
        Write = 2,
        ReadWrite = 3
    }
}
