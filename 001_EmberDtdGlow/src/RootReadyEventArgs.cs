#region Using Directives

using System;

#endregion

namespace Ember.Dtd.Glow
{
  /// <summary>
  ///   Represents the event data of a root that is ready for use, which can be accessed by the <see
  ///   cref="Root"/> property.
  /// </summary>
  public sealed class RootReadyEventArgs : EventArgs
  {
    /// <summary>
    /// Only the library creates event data. The root is stored as the same instance the reader
    /// exposes, not a copy.
    /// </summary>
    internal RootReadyEventArgs(ElementRoot root)
    {
      Root = root;
    }

    /// <summary>
    ///   Gets an <see cref="ElementRoot"/> that is ready for use.
    /// </summary>
    public ElementRoot Root
    {
      get;
    }
  }
}
