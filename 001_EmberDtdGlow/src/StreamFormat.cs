namespace Ember.Dtd.Glow
{
    /// <summary>
    /// The layout of a value inside an octet stream; the values are those of the GLOW DTD.
    /// </summary>
    public enum StreamFormat
    {
        UnsignedInt8 = 0,
        UnsignedInt16BigEndian = 2,
        UnsignedInt16LittleEndian = 3,
        UnsignedInt32BigEndian = 4,
        UnsignedInt32LittleEndian = 5,
        UnsignedInt64BigEndian = 6,
        UnsignedInt64LittleEndian = 7,
        SignedInt8 = 8,
        SignedInt16BigEndian = 10,
        SignedInt16LittleEndian = 11,
        SignedInt32BigEndian = 12,
        SignedInt32LittleEndian = 13,
        SignedInt64BigEndian = 14,
        SignedInt64LittleEndian = 15,
        IeeeFloat32BigEndian = 20,
        IeeeFloat32LittleEndian = 21,
        IeeeFloat64BigEndian = 22,
        IeeeFloat64LittleEndian = 23
    }
}
