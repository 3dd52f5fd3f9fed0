#region Using Directives

using Ember.Ber;
using Ember.Dtd.Glow.Decoding;

using System;

#endregion

namespace Ember.Dtd.Glow
{
  /// <summary>
  ///   Represents a <see cref="T:Ember.Dtd.Glow.IReader`1"/> to read <see cref="T:Ember.Dtd.Glow.ElementRoot"/> instances from a data
  ///   stream.
  /// </summary>
  ///
  /// <remarks>
  ///   One <see cref="T:Ember.Dtd.Glow.Reader"/> should be used to decode multiple <see cref="T:Ember.Dtd.Glow.ElementRoot"/> instances.
  /// </remarks>
  ///
  /// <threadsafety static="true" instance="false"/>
  public sealed class Reader : IReader<ElementRoot>, IReader
  {
    private readonly Context _context;
    private readonly Decoder<Context> _decoder;

    /// <summary>
    ///   Initializes a new instance of the <see cref="T:Ember.Dtd.Glow.Reader"/> class.
    /// </summary>
    public Reader()
    {
      // The reader subscribes to the context's RootReady event here, so every root the context
      // completes reaches this reader. The decoder below is created afterwards, on the same
      // context.
      _context = new Context(new EntryPoint());
      _context.RootReady += Context_RootReady;

      _decoder = new Decoder<Context>(_context, Tagging.Explicit);
    }

    /// <summary>
    ///   Gets the decoded <see cref="T:Ember.Dtd.Glow.ElementRoot"/>, or <see langword="null"/> if no root is ready.
    /// </summary>
    public ElementRoot Root
    {
      get;
      private set;
    }

    /// <summary>
    ///   Gets fired after an <see cref="Root"/> was successfully decoded.
    /// </summary>
    /// <remarks>
    ///   Inside of the event handler an <see cref="Root"/> is available. If the <see cref="Root"/> is not needed anymore,
    ///   call <see cref="Discard"/>.
    /// </remarks>
    public event EventHandler<RootReadyEventArgs> RootReady;

    /// <summary>
    ///   Parses one byte from a data stream.
    /// </summary>
    /// <param name="input">
    ///   The decoded byte.
    /// </param>
    public void Parse(byte input)
    {
      _decoder.Parse(input, _context);
    }

    /// <summary>
    ///   Parses one or more bytes from a data stream.
    /// </summary>
    /// <param name="buffer">
    ///   The data buffer.
    /// </param>
    /// <param name="offset">
    ///   The zero-based index of the first byte.
    /// </param>
    /// <param name="length">
    ///   The number of bytes.
    /// </param>
    public void Parse(byte[] buffer, int offset, int length)
    {
      _decoder.Parse(buffer, offset, length, _context);
    }

    /// <summary>
    ///   Discards the current decoding attempt and the current <see cref="Root"/>.
    /// </summary>
    /// <remarks>
    ///   Should be called before an <see cref="Root"/> is passed to other code or to decode a next <see cref="Root"/>.
    /// </remarks>
    public void Discard()
    {
      // Clears the exposed root first, then drops any partly decoded input and the context's own
      // state, so the next byte starts a new root.
      Root = null;
      _decoder.Discard();
      _context.Discard();
    }

    private void Context_RootReady(object sender, RootReadyEventArgs e)
    {
      // The decoder is reset as soon as a root completes. Bytes that follow are decoded as a new
      // root, while Root stays set until Discard or the next root.
      _decoder.Discard();

      // Root is set before the event is raised, so handlers can read it from the reader or from
      // the event data.
      Root = e.Root;

      // With no subscribers, the decoded root is still kept in Root.
      if (RootReady == null)
      {
        return;
      }

      // Handlers receive this reader as sender, not the context, together with the same root
      // instance.
      RootReady(this, new RootReadyEventArgs(e.Root));
    }

    void IReader.Parse(byte[] buffer, int offset, int length)
    {
      Parse(buffer, offset, length);
    }

    void IReader.Discard()
    {
      Discard();
    }

    ElementRoot IReader<ElementRoot>.Root
    {
      get
      {
        return Root;
      }
    }
  }
}
