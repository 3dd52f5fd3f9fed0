namespace Lanrotor.Common.Math
{
  /// <summary>
  /// Creates ranges without spelling out the element type.
  /// </summary>
  public static class Range
  {
    public static Range<T> Create<T>(T minimum, T maximum)
    {
      return new Range<T>(minimum, maximum);
    }
  }
}
