/*
 * Wraps an int byte count for BER lengths, with -1 marking the indefinite form; equality, hashing
 * and the operators all compare only that int.
 */
using System;

namespace Ember.Ber
{
	public struct Length : IEquatable<Length>
	{
		public Length(int value)
		{
			Value = value;
		}

		/// <summary>
		/// Containers whose length equals -1 are not closed by byte count.
		/// </summary>
		public static readonly Length Indefinite = new Length(-1);

		/// <summary>
		/// The length value.
		/// </summary>
		public int Value { get; }

		public bool IsIndefinite => Value == Indefinite.Value;
		
		public override bool Equals(object obj)
		{
            // A boxed int with the same value is not equal, because the runtime types differ.
            return obj != null && (obj.GetType() == GetType()) && Equals((Length) obj);
        }

        public override int GetHashCode()
	    {
	        return Value;
	    }

	    public override string ToString()
	    {
	        return string.Format("Length (Value = {0})", Value);
	    }

        public static bool operator ==(Length x, Length y) => x.Value == y.Value;
        public static bool operator !=(Length x, Length y) => x.Value != y.Value;

        public bool Equals(Length other) => other.Value == Value;
    }
}
