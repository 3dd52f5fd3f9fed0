using System;
using System.Collections.Generic;
using System.Linq;

namespace Ember.Ber
{
    /// <summary>
    /// A simple implementation to encode octets to an internal
    /// list; however it may be cumbersome for large messages (above 20kb).
    /// </summary>
    public sealed class MemoryEncoder : Encoder
    {
	    /// <summary>
	    /// Gets an associated, read-only, view of the internal storage.
	    /// </summary>
	    public IReadOnlyList<byte> Memory => _memory;

	    /// <summary>
	    /// Gets the amount of octets in currently stored.
	    /// </summary>
		public override int Count => _memory.Count;

	    /// <summary>
	    /// Remove all octets from storage.
	    /// </summary>
		public override void Discard()
        {
            _memory.Clear();
        }

        protected override void Append(byte input)
        {
            _memory.Add(input);
        }

        protected override void Append(byte[] input, int offset, int length)
        {
            Reserve(length);
            // From here on length is the end index, not the count.
            length += offset;

            for(; offset < length; offset++)
            {
                _memory.Add(input[offset]);
            }
        }

        protected override void Reserve(int length)
        {
            if(_memory.Count + length > _memory.Capacity)
            {
                // The extra 16 leaves space for a few later appends, and clearing the two low bits
                // rounds down to a multiple of four, so 1000 + 30 + 16 = 1046 becomes 1044.
                _memory.Capacity = (_memory.Count + length + 16) & ~3;
            }
        }
        
		// The backing store.
        private readonly List<byte> _memory = new List<byte>(1024);
    }
}
