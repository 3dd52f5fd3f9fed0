/*
 * Contract for sequential byte reading: peek, single and bulk reads, skipping, and end-of-stream
 * and remaining-length checks.
 */
using System;

namespace Lanrotor.Common.Io
{
    public interface IStreamReader
    {
        Byte Peek { get; }
        Boolean IsEndOfStream { get; }
        Int32 RemainingLength { get; }
        Byte Read();
        Int32 Read(Byte[] target, Int32 offset, Int32 length);
        Int32 Skip(Int32 bytesToSkip);
    }
}
