namespace Ember.Dtd.Glow
{
    /// <summary>
    /// The kind of matrix; the values are those of the GLOW DTD.
    /// </summary>
    public enum MatrixType
    {
        OneToN = 0,
        OneToOne = 1,
        NToN = 2
    }
}
