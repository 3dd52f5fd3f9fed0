/*
 * Writes an element to a stream as Ember BER. It builds a Glow object and encodes it through an
 * Ember Writer whose byte sink is this encoder.
 */
namespace EmberPlusView.Model.Serialization
{
  using System.IO;
  using Ember.Ber;
  using Ember.Dtd.Glow;

  internal sealed class GlowBerExporter : Encoder
  {
    public static void ToBer(ElementBase element, Stream stream)
    {
      var glow = GlowBuilder.CreateGlow(element);
      var exporter = new GlowBerExporter(stream);
      var writer = new Writer<GlowBerExporter>(exporter);
      // A root's Glow is already an element collection. Any other element is wrapped in a one-item
      // root collection first.
      if (element.IsRoot)
      {
        writer.Encode(glow as ElementCollection);
      }
      else
      {
        writer.Encode(Root.Create(new[] { glow }));
      }
    }

    private readonly Stream _stream;

    private int _cursor;

    public override int Count
    {
      get { return _cursor; }
    }

    /// <summary>
    /// _cursor counts every byte written, and Count reports it.
    /// </summary>
    protected override void Append(byte input)
    {
      _cursor++;
      _stream.WriteByte(input);
    }

    protected override void Append(byte[] input, int offset, int length)
    {
      _cursor += length;
      _stream.Write(input, offset, length);
    }

    /// <summary>
    /// Nothing is reserved, because the bytes go straight to the stream.
    /// </summary>
    protected override void Reserve(int length)
    {
    }

    /// <summary>
    /// Setting Position needs a seekable stream.
    /// </summary>
    public override void Discard()
    {
      _cursor = 0;
      _stream.Position = 0;
    }

    private GlowBerExporter(Stream stream)
    {
      _stream = stream;
    }
  }
}
