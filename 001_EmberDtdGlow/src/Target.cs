#region Using Directives

using Ember.Ber;

#endregion

namespace Ember.Dtd.Glow
{
  /// <summary>
  ///   Describes a signal, where a streaming provider sends a value to an end device (indication).
  /// </summary>
  public sealed class Target : Signal
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="Target"/> class.
    /// </summary>
    public Target()
      : base(Tags.Type.Target)
    { }

    /// <summary>
    ///   Initializes a new instance of the <see cref="Target"/> class with the specified signal number.
    /// </summary>
    /// <param name="number">
    ///   The signal number.
    /// </param>
    public Target(int number)
      : base(Tags.Type.Target)
    {
      // The int widens to the long? property. The parameterless constructor leaves Number null.
      Number = number;
    }
  }
}
