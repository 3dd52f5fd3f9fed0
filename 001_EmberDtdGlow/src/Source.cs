#region Using Directives

using Ember.Ber;

#endregion

namespace Ember.Dtd.Glow
{
  /// <summary>
  ///   Describes a signal, where an end device sends a value to the provider (request).
  /// </summary>
  public sealed class Source : Signal
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="Source"/> class.
    /// </summary>
    public Source()
      : base(Tags.Type.Source)
    { }

    /// <summary>
    ///   Initializes a new instance of the <see cref="Source"/> class with the specified signal number.
    /// </summary>
    /// <param name="number">
    ///   The signal number.
    /// </param>
    public Source(int number)
      : base(Tags.Type.Source)
    {
      // The int widens to the long? property. The parameterless constructor leaves Number null.
      Number = number;
    }
  }
}
