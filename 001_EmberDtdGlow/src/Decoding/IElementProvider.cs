namespace Ember.Dtd.Glow.Decoding
{
    /// <summary>
    /// A processor that hands out the element it fills, so an enclosing sequence can collect it.
    /// </summary>
    internal interface IElementProvider<T>
    {
        T Element { get; }
    }
}
