#region Using Directives

using Ember.Ber;
using Ember.Ber.Extensions;
using Ember.Dtd.Glow.Extensions;

#endregion

namespace Ember.Dtd.Glow
{
  /// <summary>
  ///   Represents the GLOW DTD StreamDescription.
  /// </summary>
  public sealed class StreamDescription : IEncodable
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="StreamDescription"/> class with the specified format and data stream
    ///   offset.
    /// </summary>
    /// <param name="format">
    ///   The data stream format.
    /// </param>
    /// <param name="offset">
    ///   The data stream offset.
    /// </param>
    public StreamDescription(StreamFormat format, int offset)
    {
      // Both values become non-null here, and the int offset widens to long. The internal
      // constructor leaves both null.
      Format = format;
      Offset = offset;
    }

    internal StreamDescription()
    { }

    /// <summary>
    ///   Gets or sets the data stream format.
    /// </summary>
    public StreamFormat? Format
    {
      get;
      internal set;
    }

    /// <summary>
    ///   Gets or sets the data stream offset.
    /// </summary>
    public long? Offset
    {
      get;
      internal set;
    }

    void IEncodable.Encode(Encoder output, Tag outerTag)
    {
      output.WriteEnterContainer(outerTag, Tags.Type.StreamDescription);

      // Format is written before Offset, inside a StreamDescription container.
      output.Write(Tags.StreamDescription.Format, Format);
      output.Write(Tags.StreamDescription.Offset, Offset);

      output.WriteLeaveContainer();
    }
  }
}
