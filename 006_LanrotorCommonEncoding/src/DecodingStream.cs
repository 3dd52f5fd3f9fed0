using System;
using System.Runtime.CompilerServices;
using Lanrotor.Common.Memory;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Encoding
{
  /// <summary>
  /// Represents a container that is responsible for sequentially decoding from a binary buffer.
  /// </summary>
  public sealed class DecodingStream : IDecodingStream
  {
    private readonly IEncodingTraits _traits;

    /// <summary>
    /// The source array is shared with every view, never copied, so views see later changes to it.
    /// </summary>
    private readonly byte[] _source;
    /// <summary>
    /// _offset and _capacity keep the window given at construction. _cursor and _length move as
    /// values are read.
    /// </summary>
    private readonly int _offset;
    private readonly int _capacity;

    /// <summary>
    /// _cursor is an index into the whole source array, not into the window, and _length is the
    /// number of bytes left from that index.
    /// </summary>
    private int _cursor;
    private int _length;

    /// <summary>
    /// Initializes a new stream for decoding purposes.
    /// </summary>
    public DecodingStream(IEncodingTraits traits, byte[] source, int offset, int length)
    {
      Contract.ArgumentNotNull(traits, nameof(traits));
      Contract.ArgumentNotNull(source, nameof(source));
      Contract.ArgumentWithinRange(source, offset, length);

      _traits = traits;

      _source = source;
      _cursor = offset;
      _length = length;

      _offset = offset;
      _capacity = length;
    }

    /// <summary>
    /// Retrieves the remaining length of the underlying buffer.
    /// </summary>
    public int Length => _length;

    /// <summary>
    /// Retrieves the length of a potential <see cref="IDecodingStream"/> of the specified offset in the specified origin.
    /// </summary>
    /// <remarks>
    /// This method can be useful to retrieve the exact length of a potential stream.
    /// </remarks>
    public int ViewLength(ViewOrigin origin, int offset)
    {
      switch (origin)
      {
        case ViewOrigin.Absolute:
          return _capacity - offset;
        case ViewOrigin.Relative:
          return _length - offset;
        default:
          // An unknown origin yields 0 here, whereas View throws for the same input.
          return 0;
      }
    }

    /// <summary>
    /// Retrieves a new decoding stream controlling the specified view of this instance.
    /// </summary>
    public IDecodingStream View(ViewOrigin origin, int offset, int length)
    {
      switch (origin)
      {
        case ViewOrigin.Absolute:
          Contract.ArgumentWithinRange(_source, _offset + offset, length);
          return new DecodingStream(this, _offset + offset, length);
        case ViewOrigin.Relative:
          // The view starts at the current cursor plus offset. Creating it does not move this
          // stream's cursor.
          Contract.ArgumentWithinRange(_source, _cursor + offset, length);
          return new DecodingStream(_traits, _source, _cursor + offset, length);
        default:
          // Only Absolute and Relative are accepted.
          throw new InvalidOperationException($"Invalid origin has been specified: {origin}.");
      }
    }

    /// <summary>
    /// Pads the specified number of bytes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DecodingStream Pad(int count)
    {
      // Only moves the cursor. The skipped bytes are never read.
      _cursor += count;
      _length -= count;

      return this;
    }

    /// <summary>
    /// Decodes a 64-bit signed integer occupying the specified number of bits found within the buffer, transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long Decode(long @default, int encodedLength)
    {
      // The traits may change size through ref, so the cursor moves by the size reported back
      // rather than the size requested.
      var size = encodedLength;

      var value = _traits.Decode(_source, _cursor, ref size, @default);
      _cursor += size;
      _length -= size;

      return value;
    }

    /// <summary>
    /// Decodes an 8-bit unsigned integer found within the buffer, transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public byte Decode(byte @default)
    {
      var value = _traits.Decode(_source, _cursor, @default);

      // Moves exactly one byte. DynamicEncodingStream also counts a char as one byte, so the two
      // sides stay aligned.
      _cursor++;
      _length--;

      return value;
    }

    /// <summary>
    /// Decodes an 8-bit character found within the buffer, transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public char Decode(char @default)
    {
      var value = _traits.Decode(_source, _cursor, @default);

      _cursor++;
      _length--;

      return value;
    }

    /// <summary>
    /// Decodes a 16-bit unsigned integer found within the buffer, transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ushort Decode(ushort @default)
    {
      var value = _traits.Decode(_source, _cursor, @default);

      _cursor += 2;
      _length -= 2;

      return value;
    }

    /// <summary>
    /// Decodes a 16-bit signed integer found within the buffer, transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public short Decode(short @default)
    {
      var value = _traits.Decode(_source, _cursor, @default);

      _cursor += 2;
      _length -= 2;

      return value;
    }

    /// <summary>
    /// Decodes a 32-bit unsigned integer found within the buffer, transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public uint Decode(uint @default)
    {
      var value = _traits.Decode(_source, _cursor, @default);

      _cursor += 4;
      _length -= 4;

      return value;
    }

    /// <summary>
    /// Decodes a 32-bit signed integer found within the buffer, transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int Decode(int @default)
    {
      var value = _traits.Decode(_source, _cursor, @default);

      _cursor += 4;
      _length -= 4;

      return value;
    }

    /// <summary>
    /// Decodes a 64-bit unsigned integer found within the buffer, transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ulong Decode(ulong @default)
    {
      var value = _traits.Decode(_source, _cursor, @default);

      _cursor += 8;
      _length -= 8;

      return value;
    }

    /// <summary>
    /// Decodes a 64-bit signed integer found within the buffer, transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public long Decode(long @default)
    {
      var value = _traits.Decode(_source, _cursor, @default);

      _cursor += 8;
      _length -= 8;

      return value;
    }

    /// <summary>
    /// Decodes a 32-bit floating point number found within the buffer, transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public float Decode(float @default)
    {
      var value = _traits.Decode(_source, _cursor, @default);

      _cursor += 4;
      _length -= 4;

      return value;
    }

    /// <summary>
    /// Decodes a 64-bit floating point number found within the buffer, transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public double Decode(double @default)
    {
      var value = _traits.Decode(_source, _cursor, @default);

      _cursor += 8;
      _length -= 8;

      return value;
    }

    /// <summary>
    /// Decodes a stream of bytes found within the buffer, transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public int Decode(byte[] target, int offset, int length)
    {
      // Returns the requested length, and the cursor moves by that same amount.
      Segment.Copy(_source, _cursor, target, offset, length);

      _cursor += length;
      _length -= length;

      return length;
    }

    /// <summary>
    /// Initializes a new view of the specified encoding stream.
    /// </summary>
    private DecodingStream(DecodingStream owner, int offset, int length)
    {
      // A view shares its owner's traits, array and window bounds but keeps its own cursor, so
      // reads on the view do not move the owner.
      _traits = owner._traits;

      _source = owner._source;
      _offset = owner._offset;
      _capacity = owner._capacity;

      _cursor = offset;
      _length = length;
    }

    /// <summary>
    /// Retrieves the remaining length of the underlying buffer.
    /// </summary>
    int IDecodingStream.Length => Length;

    /// <summary>
    /// Pads the specified number of bytes.
    /// </summary>
    IDecodingStream IDecodingStream.Pad(int count)
    {
      // The interface forwards to the public method, which returns the concrete type so calls can
      // be chained without casts.
      return Pad(count);
    }

    /// <summary>
    /// Decodes a 64-bit signed integer occupying the specified number of bits found within the buffer, transfers the cursor.
    /// </summary>
    long IDecodingStream.Decode(long @default, int encodedLength)
    {
      return Decode(@default, encodedLength);
    }

    /// <summary>
    /// Decodes an 8-bit unsigned integer found within the buffer, transfers the cursor.
    /// </summary>
    byte IDecodingStream.Decode(byte @default)
    {
      return Decode(@default);
    }

    /// <summary>
    /// Decodes an 8-bit character found within the buffer, transfers the cursor.
    /// </summary>
    char IDecodingStream.Decode(char @default)
    {
      return Decode(@default);
    }

    /// <summary>
    /// Decodes a 16-bit unsigned integer found within the buffer, transfers the cursor.
    /// </summary>
    ushort IDecodingStream.Decode(ushort @default)
    {
      return Decode(@default);
    }

    /// <summary>
    /// Decodes a 16-bit signed integer found within the buffer, transfers the cursor.
    /// </summary>
    short IDecodingStream.Decode(short @default)
    {
      return Decode(@default);
    }

    /// <summary>
    /// Decodes a 32-bit unsigned integer found within the buffer, transfers the cursor.
    /// </summary>
    uint IDecodingStream.Decode(uint @default)
    {
      return Decode(@default);
    }

    /// <summary>
    /// Decodes a 32-bit signed integer found within the buffer, transfers the cursor.
    /// </summary>
    int IDecodingStream.Decode(int @default)
    {
      return Decode(@default);
    }

    /// <summary>
    /// Decodes a 64-bit unsigned integer found within the buffer, transfers the cursor.
    /// </summary>
    ulong IDecodingStream.Decode(ulong @default)
    {
      return Decode(@default);
    }

    /// <summary>
    /// Decodes a 64-bit signed integer found within the buffer, transfers the cursor.
    /// </summary>
    long IDecodingStream.Decode(long @default)
    {
      return Decode(@default);
    }

    /// <summary>
    /// Decodes a 32-bit floating point number found within the buffer, transfers the cursor.
    /// </summary>
    float IDecodingStream.Decode(float @default)
    {
      return Decode(@default);
    }

    /// <summary>
    /// Decodes a 64-bit floating point number found within the buffer, transfers the cursor.
    /// </summary>
    double IDecodingStream.Decode(double @default)
    {
      return Decode(@default);
    }

    /// <summary>
    /// Decodes a stream of bytes found within the buffer, transfers the cursor.
    /// </summary>
    int IDecodingStream.Decode(byte[] target, int offset, int length)
    {
      return Decode(target, offset, length);
    }
  }
}
