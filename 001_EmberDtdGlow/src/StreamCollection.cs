/*
 * A root element holding stream entries, which visitors reach through Accept and which encodes
 * them as one StreamCollection container under the caller's outer tag.
 */
#region Using Directives

using Ember.Dtd.Glow.Extensions;

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Ember.Dtd.Glow
{
  /// <summary>
  ///   Represents the GLOW DTD StreamCollection.
  /// </summary>
  public sealed class StreamCollection : ElementRoot
  {
    internal StreamCollection(IEnumerable<StreamEntry> entries)
    {
      // ToArray copies the sequence, so later changes to the caller's collection do not reach
      // Entries.
      Entries = entries.ToArray();
    }

    /// <summary>
    /// Entries stays null until set through the internal setter.
    /// </summary>
    internal StreamCollection()
    { }

    /// <summary>
    ///   Gets the collection of stream entries.
    /// </summary>
    public StreamEntry[] Entries
    {
      get;
      internal set;
    }

    public override TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state)
    {
      return visitor.Visit(this, state);
    }

    protected override void Encode(Ber.Encoder output, Ber.Tag outerTag)
    {
      output.Write(outerTag, Entries, Tags.Type.StreamCollection);
    }
  }
}
