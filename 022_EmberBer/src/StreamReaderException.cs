/*
 * An EmberException subtype, creatable only within this assembly, carrying a message and an
 * optional cause.
 */
using System;

namespace Ember.Ber
{
	public sealed class StreamReaderException : EmberException
	{
		internal StreamReaderException(string message, Exception innerException = null)
			: base(message, innerException)
		{ }
	}
}
