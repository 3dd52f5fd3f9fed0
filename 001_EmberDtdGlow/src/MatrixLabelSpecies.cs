namespace Ember.Dtd.Glow
{
    /// <summary>
    /// The number below a matrix label base path that holds the target or the source labels.
    /// </summary>
    public enum MatrixLabelSpecies
    {
        Target = 1,
        Source = 2
    }
}
