/*
 * Exception raised for schema serialization failures; its constructors are internal, so only this
 * assembly creates it, optionally wrapping a cause.
 */
using System;

namespace Lanrotor.Protocol.Framework.Serialization
{
    public sealed class SchemaSerializationException : Exception
    {
        internal SchemaSerializationException(string message)
            : base(message)
        {
        }

        internal SchemaSerializationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
