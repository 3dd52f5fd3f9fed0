namespace Ember.Dtd.Glow
{
    /// <summary>
    /// How the targets and sources of a matrix are numbered; the values are those of the GLOW DTD.
    /// </summary>
    public enum MatrixAddressingMode
    {
        Linear = 0,
        NonLinear = 1
    }
}
