namespace Lanrotor.Common.Math
{
  /// <summary>
  /// A closed range from Minimum to Maximum, both included.
  /// </summary>
  public struct Range<T>
  {
    public Range(T minimum, T maximum)
    {
      Minimum = minimum;
      Maximum = maximum;
    }

    public T Minimum { get; }

    public T Maximum { get; }
  }
}
