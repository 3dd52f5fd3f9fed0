/*
 * Declares a sealed, serializable exception that wraps an inner exception with a message.
 */
using System;

namespace Lanrotor.Common.Io.Impl
{
    [Serializable]
    internal sealed class SocketTaskException : Exception
    {
        /// <summary>
        /// The only constructor takes both a message and the wrapped exception.
        /// </summary>
        public SocketTaskException(string message, Exception innerException) : base(message, innerException) { }           
    }
}
