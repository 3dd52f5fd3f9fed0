using System;
using System.Resources;

namespace Ember.Ber
{
    public sealed class DecodingException: EmberException
    {
        /// <summary>
        /// Internal, so code outside the assembly can catch it but not create it.
        /// </summary>
        internal DecodingException(string message, Exception innerException = null):
            base(message, innerException)
        {
        }
    }
}
