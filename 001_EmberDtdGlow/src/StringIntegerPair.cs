#region Using Directives

using Ember.Ber;
using Ember.Ber.Extensions;

#endregion

namespace Ember.Dtd.Glow
{
  /// <summary>
  ///   Represents the GLOW DTD StringIntegerPair.
  /// </summary>
  public sealed class StringIntegerPair : IEncodable
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="StringIntegerPair"/> class, for which the first and second part are
    ///   specified.
    /// </summary>
    /// <param name="first">
    ///   The first part.
    /// </param>
    /// <param name="second">
    ///   The second part.
    /// </param>
    public StringIntegerPair(string first, long second)
    {
      // Both parts are set here. The public parameterless constructor leaves them null, and
      // because the setters are internal, outside callers cannot fill them in later.
      First = first;
      Second = second;
    }

    /// <summary>
    ///   Initializes a new instance of the <see cref="StringIntegerPair"/> class.
    /// </summary>
    public StringIntegerPair()
    { }

    /// <summary>
    ///   Gets or sets the string part.
    /// </summary>
    public string First
    {
      get;
      internal set;
    }

    /// <summary>
    ///   Gets or sets the integer part.
    /// </summary>
    public long? Second
    {
      get;
      internal set;
    }

    void IEncodable.Encode(Encoder output, Tag outerTag)
    {
      output.WriteEnterContainer(outerTag, Tags.Type.StringIntegerPair);

      // The string part is written before the integer part, inside a StringIntegerPair container.
      output.Write(Tags.StringIntegerPair.EntryString, First);
      output.Write(Tags.StringIntegerPair.EntryInteger, Second);

      output.WriteLeaveContainer();
    }
  }
}
