using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Lanrotor.Common.Memory;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Encoding
{
  /// <summary>
  /// Represents a container that is responsible for sequentially encoding into a binary buffer.
  /// </summary>
  /// <remarks>
  /// Contrarily to its <see cref="EncodingStream"/> counterpart that over-commits a binary buffer (ahead of time) using
  /// its own length specification regardless of the actual encoded length involved, this encoding stream implementation
  /// will allocate a binary buffer once encodings have been completed, directly reporting accumulated length within its
  /// own container.
  /// </remarks>
  public sealed class DynamicEncodingStream : IEncodingStream
  {
    /// <summary>
    /// Values are only recorded here. Nothing is written until ToArray runs, and the same traits
    /// are used then.
    /// </summary>
    private readonly IEncodingTraits _traits;

    /// <summary>
    /// The sum of the lengths declared when each value was pushed. ToArray allocates exactly this
    /// many bytes.
    /// </summary>
    private int _encodedLength;
    /// <summary>
    /// The traits are structs, so storing them as ITrait boxes each one. The list keeps them in
    /// push order, which is the order of the bytes.
    /// </summary>
    private readonly List<ITrait> _values = new List<ITrait>();

    /// <summary>
    /// Initializes a new stream for encoding purposes.
    /// </summary>
    public DynamicEncodingStream(IEncodingTraits traits)
    {
      Contract.ArgumentNotNull(traits, nameof(traits));

      _traits = traits;
    }

    /// <summary>
    /// Retrieves the length of the encoded sequence of bytes.
    /// </summary>
    public int Length => _encodedLength;

    /// <summary>
    /// Encodes the specified number of bytes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DynamicEncodingStream Pad(int count)
    {
      // Padding reserves count bytes without writing them, so they remain zero in the freshly
      // allocated array.
      Push(new PadTrait(count), count);
      return this;
    }

    /// <summary>
    /// Encodes a 32-bit floating point number and transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DynamicEncodingStream Encode(float value)
    {
      Push(new SingleTrait(value), 4);
      return this;
    }

    /// <summary>
    /// Encodes a 64-bit floating point number and transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DynamicEncodingStream Encode(double value)
    {
      Push(new DoubleTrait(value), 8);
      return this;
    }

    /// <summary>
    /// Encodes a 64-bit signed integer occupying the specified number of bits into the buffer and transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DynamicEncodingStream Encode(long value, int encodedLength)
    {
      // encodedLength is counted as bytes when the buffer is sized and is passed unchanged to the
      // traits when encoding. The number of bytes the traits write must match it, or later values
      // land at the wrong offset.
      Push(new CustomTrait(value, encodedLength), encodedLength);
      return this;
    }

    /// <summary>
    /// Encodes a 64-bit signed integer into the buffer and transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DynamicEncodingStream Encode(long value)
    {
      Push(new Signed64Trait(value), 8);
      return this;
    }

    /// <summary>
    /// Encodes a 64-bit unsigned integer into the buffer and transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DynamicEncodingStream Encode(ulong value)
    {
      Push(new Unsigned64Trait(value), 8);
      return this;
    }

    /// <summary>
    /// Encodes a 32-bit signed integer into the buffer and transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DynamicEncodingStream Encode(int value)
    {
      Push(new Signed32Trait(value), 4);
      return this;
    }

    /// <summary>
    /// Encodes a 32-bit unsigned integer into the buffer and transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DynamicEncodingStream Encode(uint value)
    {
      Push(new Unsigned32Trait(value), 4);
      return this;
    }

    /// <summary>
    /// Encodes a 16-bit signed integer into the buffer and transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DynamicEncodingStream Encode(short value)
    {
      Push(new Signed16Trait(value), 2);
      return this;
    }

    /// <summary>
    /// Encodes a 16-bit unsigned integer into the buffer and transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DynamicEncodingStream Encode(ushort value)
    {
      Push(new Unsigned16Trait(value), 2);
      return this;
    }

    /// <summary>
    /// Encodes an 8-bit character into the buffer and transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DynamicEncodingStream Encode(char value)
    {
      // A char is counted as one byte, matching what DecodingStream reads back.
      Push(new Signed8Trait(value), 1);
      return this;
    }

    /// <summary>
    /// Encodes an 8-bit unsigned integer into the buffer and transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DynamicEncodingStream Encode(byte value)
    {
      Push(new Unsigned8Trait(value), 1);
      return this;
    }

    /// <summary>
    /// Encodes a stream of bytes into the buffer and transfers the cursor.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public DynamicEncodingStream Encode(byte[] value, int offset, int length)
    {
      // Only a reference to the caller's array is stored. Bytes are copied at ToArray, so changes
      // made to the array before then appear in the output.
      Push(new RawTrait(value, offset, length), length);
      return this;
    }

    /// <summary>
    /// Allocates an array with all encoded bytes.
    /// </summary>
    public byte[] ToArray()
    {
      // Each call encodes again into a new array. The stream stays usable, and later values are
      // appended after the earlier ones.
      var offset = 0;
      // For example, Encode(int), Encode(short) and Pad(2) give 4 + 2 + 2 = 8 bytes.
      var buffer = new byte[_encodedLength];

      for (int i = 0, count = _values.Count; i < count; i++)
      {
        // Each trait is placed at the sum of the byte counts the earlier traits returned. These
        // counts must equal the lengths declared at push time, or the buffer is too small or left
        // partly empty.
        offset += _values[i].Encode(_traits, buffer, offset);
      }

      return buffer;
    }

    /// <summary>
    /// Pushes the specified trait into this encoding stream.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void Push(ITrait trait, int length)
    {
      // The length is added at push time so that Length is known before any bytes exist.
      _values.Add(trait);
      _encodedLength += length;
    }

    /// <summary>
    /// Represents an encoding trait.
    /// </summary>
    private interface ITrait
    {
      /// <summary>
      /// Encodes this trait into the specified buffer and offset.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      int Encode(IEncodingTraits traits, byte[] buffer, int offset);
    }

    /// <summary>
    /// Represents a 8-bit unsigened integer encoding trait.
    /// </summary>
    private struct Unsigned8Trait : ITrait
    {
      private readonly byte _value;

      public Unsigned8Trait(byte value)
      {
        _value = value;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      int ITrait.Encode(IEncodingTraits traits, byte[] buffer, int offset)
      {
        return traits.Encode(_value, buffer, offset);
      }
    }

    /// <summary>
    /// Represents a 16-bit unsigened integer encoding trait.
    /// </summary>
    private struct Unsigned16Trait : ITrait
    {
      private readonly ushort _value;

      public Unsigned16Trait(ushort value)
      {
        _value = value;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      int ITrait.Encode(IEncodingTraits traits, byte[] buffer, int offset)
      {
        return traits.Encode(_value, buffer, offset);
      }
    }

    /// <summary>
    /// Represents a 32-bit unsigened integer encoding trait.
    /// </summary>
    private struct Unsigned32Trait : ITrait
    {
      private readonly uint _value;

      public Unsigned32Trait(uint value)
      {
        _value = value;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      int ITrait.Encode(IEncodingTraits traits, byte[] buffer, int offset)
      {
        return traits.Encode(_value, buffer, offset);
      }
    }

    /// <summary>
    /// Represents a 64-bit unsigened integer encoding trait.
    /// </summary>
    private struct Unsigned64Trait : ITrait
    {
      private readonly ulong _value;

      public Unsigned64Trait(ulong value)
      {
        _value = value;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      int ITrait.Encode(IEncodingTraits traits, byte[] buffer, int offset)
      {
        return traits.Encode(_value, buffer, offset);
      }
    }

    /// <summary>
    /// Represents an 8-bit character encoding trait.
    /// </summary>
    private struct Signed8Trait : ITrait
    {
      private readonly char _value;

      public Signed8Trait(char value)
      {
        _value = value;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      int ITrait.Encode(IEncodingTraits traits, byte[] buffer, int offset)
      {
        return traits.Encode(_value, buffer, offset);
      }
    }

    /// <summary>
    /// Represents a 16-bit signed integer encoding trait.
    /// </summary>
    private struct Signed16Trait : ITrait
    {
      private readonly short _value;

      public Signed16Trait(short value)
      {
        _value = value;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      int ITrait.Encode(IEncodingTraits traits, byte[] buffer, int offset)
      {
        return traits.Encode(_value, buffer, offset);
      }
    }

    /// <summary>
    /// Represents a 32-bit signed integer encoding trait.
    /// </summary>
    private struct Signed32Trait : ITrait
    {
      private readonly int _value;

      public Signed32Trait(int value)
      {
        _value = value;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      int ITrait.Encode(IEncodingTraits traits, byte[] buffer, int offset)
      {
        return traits.Encode(_value, buffer, offset);
      }
    }

    /// <summary>
    /// Represents a 64-bit signed integer encoding trait.
    /// </summary>
    private struct Signed64Trait : ITrait
    {
      private readonly long _value;

      public Signed64Trait(long value)
      {
        _value = value;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      int ITrait.Encode(IEncodingTraits traits, byte[] buffer, int offset)
      {
        return traits.Encode(_value, buffer, offset);
      }
    }

    /// <summary>
    /// Represents a 32-bit float encoding trait.
    /// </summary>
    private struct SingleTrait : ITrait
    {
      private readonly float _value;

      public SingleTrait(float value)
      {
        _value = value;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      int ITrait.Encode(IEncodingTraits traits, byte[] buffer, int offset)
      {
        return traits.Encode(_value, buffer, offset);
      }
    }

    /// <summary>
    /// Represents a 64-bit float encoding trait.
    /// </summary>
    private struct DoubleTrait : ITrait
    {
      private readonly double _value;

      public DoubleTrait(double value)
      {
        _value = value;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      int ITrait.Encode(IEncodingTraits traits, byte[] buffer, int offset)
      {
        return traits.Encode(_value, buffer, offset);
      }
    }

    /// <summary>
    /// Represents a custom-encoded integer encoding trait.
    /// </summary>
    private struct CustomTrait : ITrait
    {
      private readonly long _value;
      private readonly int _encodedLength;

      public CustomTrait(long value, int encodedLength)
      {
        _value = value;
        _encodedLength = encodedLength;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      int ITrait.Encode(IEncodingTraits traits, byte[] buffer, int offset)
      {
        // Passes the caller's length through, the same number Push added to the total.
        return traits.Encode(_value, _encodedLength, buffer, offset);
      }
    }

    /// <summary>
    /// Represents a raw stream of bytes encoding trait.
    /// </summary>
    private struct RawTrait : ITrait
    {
      private readonly byte[] _buffer;
      private readonly int _offset;
      private readonly int _length;

      public RawTrait(byte[] buffer, int offset, int length)
      {
        _buffer = buffer;
        _length = length;
        _offset = offset;
      }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      int ITrait.Encode(IEncodingTraits traits, byte[] buffer, int offset)
      {
        // Copies only when ToArray runs, reading whatever the source array holds at that moment.
        Segment.Copy(_buffer, _offset, buffer, offset, _length);
        return _length;
      }
    }

    /// <summary>
    /// Represents a padding trait.
    /// </summary>
    private struct PadTrait : ITrait
    {
      private readonly int _count;

      public PadTrait(int count)
      {
        _count = count;
      }

      int ITrait.Encode(IEncodingTraits traits, byte[] buffer, int offset)
      {
        // Writes nothing and reports the reserved count, so ToArray skips over the zeroed bytes.
        return _count;
      }
    }

    /// <summary>
    /// Retrieves the length of the encoded sequence of bytes.
    /// </summary>
    int IEncodingStream.Length => Length;

    /// <summary>
    /// Encodes the specified number of bytes.
    /// </summary>
    IEncodingStream IEncodingStream.Pad(int count)
    {
      // Forwards to the public method; the public overloads return DynamicEncodingStream so calls
      // can be chained without casts.
      return Pad(count);
    }

    /// <summary>
    /// Encodes a 32-bit floating point number and transfers the cursor.
    /// </summary>
    IEncodingStream IEncodingStream.Encode(float value)
    {
      return Encode(value);
    }

    /// <summary>
    /// Encodes a 64-bit floating point number and transfers the cursor.
    /// </summary>
    IEncodingStream IEncodingStream.Encode(double value)
    {
      return Encode(value);
    }

    /// <summary>
    /// Encodes a 64-bit signed integer occupying the specified number of bits into the buffer and transfers the cursor.
    /// </summary>
    IEncodingStream IEncodingStream.Encode(long value, int encodedLength)
    {
      return Encode(value, encodedLength);
    }

    /// <summary>
    /// Encodes a 64-bit signed integer into the buffer and transfers the cursor.
    /// </summary>
    IEncodingStream IEncodingStream.Encode(long value)
    {
      return Encode(value);
    }

    /// <summary>
    /// Encodes a 64-bit unsigned integer into the buffer and transfers the cursor.
    /// </summary>
    IEncodingStream IEncodingStream.Encode(ulong value)
    {
      return Encode(value);
    }

    /// <summary>
    /// Encodes a 32-bit signed integer into the buffer and transfers the cursor.
    /// </summary>
    IEncodingStream IEncodingStream.Encode(int value)
    {
      return Encode(value);
    }

    /// <summary>
    /// Encodes a 32-bit unsigned integer into the buffer and transfers the cursor.
    /// </summary>
    IEncodingStream IEncodingStream.Encode(uint value)
    {
      return Encode(value);
    }

    /// <summary>
    /// Encodes a 16-bit signed integer into the buffer and transfers the cursor.
    /// </summary>
    IEncodingStream IEncodingStream.Encode(short value)
    {
      return Encode(value);
    }

    /// <summary>
    /// Encodes a 16-bit unsigned integer into the buffer and transfers the cursor.
    /// </summary>
    IEncodingStream IEncodingStream.Encode(ushort value)
    {
      return Encode(value);
    }

    /// <summary>
    /// Encodes an 8-bit character into the buffer and transfers the cursor.
    /// </summary>
    IEncodingStream IEncodingStream.Encode(char value)
    {
      return Encode(value);
    }

    /// <summary>
    /// Encodes an 8-bit unsigned integer into the buffer and transfers the cursor.
    /// </summary>
    IEncodingStream IEncodingStream.Encode(byte value)
    {
      return Encode(value);
    }

    /// <summary>
    /// Encodes a stream of bytes into the buffer and transfers the cursor.
    /// </summary>
    IEncodingStream IEncodingStream.Encode(byte[] value, int offset, int length)
    {
      return Encode(value, offset, length);
    }

    /// <summary>
    /// Allocates an array with all encoded bytes.
    /// </summary>
    byte[] IEncodingStream.ToArray()
    {
      return ToArray();
    }
  }
}
