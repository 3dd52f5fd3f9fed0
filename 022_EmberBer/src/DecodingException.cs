using System;
using System.Resources;

namespace Ember.Ber
{
    public sealed class DecodingException: EmberException
    {
        /// <summary>
        /// Public, so framing code in other assemblies can raise it too.
        /// </summary>
        public DecodingException(string message, Exception innerException = null):
            base(message, innerException)
        {
        }
    }
}
