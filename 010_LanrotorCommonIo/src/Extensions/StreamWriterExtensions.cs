/*
 * Gives any IStreamWriter overloads for byte sequences and arrays. Each overload narrows to the
 * offset/length form, which checks the range and wraps the bytes in a StreamBuffer for the
 * writer's single Write method.
 */
using System;
using System.Collections.Generic;

using Lanrotor.Common.Extensions;
using Lanrotor.Common.Validation;

namespace Lanrotor.Common.Io.Extensions
{
    public static class StreamWriterExtensions
    {
        public static void Write(this IStreamWriter writer, IEnumerable<Byte> data)
        {
            Contract.ArgumentNotNull(data, "data");

            // AsArray turns the sequence into an array so the array overloads can take over.
            Write(writer, data.AsArray());
        }

        public static void Write(this IStreamWriter writer, Byte[] data)
        {
            Contract.ArgumentNotNull(data, "data");

            Write(writer, data, 0, data.Length);
        }

        public static void Write(this IStreamWriter writer, Byte[] data, Int32 offset, Int32 length)
        {
            Contract.ArgumentNotNull(data, "data");
            Contract.ArgumentWithinRange(data, offset, length);

            writer.Write(new StreamBuffer(data, offset, length));
        }
    }
}
