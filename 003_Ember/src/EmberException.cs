/*
 * An Exception subclass carrying a message and an optional wrapped cause.
 */
using System;

namespace Ember
{
    public class EmberException : Exception
    {
        public EmberException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
