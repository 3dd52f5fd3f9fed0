#region Using Directives

using Ember.Ber.Extensions;
using Ember.Dtd.Glow.Extensions;

#endregion

namespace Ember.Dtd.Glow
{
  /// <summary>
  ///   Represents the GLOW DTD StreamEntry.
  /// </summary>
  public sealed class StreamEntry : IEncodable
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="StreamEntry"/> class, for which the stream identifier and value are
    ///   specified.
    /// </summary>
    /// <param name="identifier">
    ///   The stream identifier.
    /// </param>
    /// <param name="value">
    ///   The stream value.
    /// </param>
    public StreamEntry(int identifier, Value value)
    {
      // The int identifier widens to long?. The internal constructor leaves both Identifier and
      // Value null.
      Identifier = identifier;
      Value = value;
    }

    internal StreamEntry()
    { }

    /// <summary>
    ///   Gets or sets the stream identifier.
    /// </summary>
    public long? Identifier
    {
      get;
      internal set;
    }

    /// <summary>
    ///   Gets or sets the stream value.
    /// </summary>
    public Value Value
    {
      get;
      internal set;
    }

    void IEncodable.Encode(Ber.Encoder output, Ber.Tag outerTag)
    {
      output.WriteEnterContainer(outerTag, Tags.Type.StreamEntry);

      output.Write(Tags.StreamEntry.StreamIdentifier, Identifier);
      // Value is IEncodable, so the Write overload for encodable values is selected and the value
      // is written as a nested element.
      output.Write(Tags.StreamEntry.StreamValue, Value);

      output.WriteLeaveContainer();
    }
  }
}
