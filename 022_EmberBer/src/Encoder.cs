using System.Linq;

namespace Ember.Ber
{
    /// <summary>
    /// An abstract encoder for generating a series of octets according to the
    /// BER specification. An inheritor should provide concrete storage via.
    /// <see cref="Append(byte)" />,
    /// <see cref="Append(byte[],int,int)" />,
    /// <see cref="Reserve" /> and
    /// <see cref="Discard" />.
    /// </summary>
    /// <remarks>By design this class only understands containers and single leaf values.
    /// It is the diligence of the caller to use the expected rules for construction the outbound aggregates.
    /// It is not necessary to provide <see cref="Length.Indefinite" /> values as a result of this implied relationship.
    /// </remarks>
    public abstract class Encoder : IStreamWriter
    {
	    /// <summary>
	    /// Four zero octets close both the outer and the inner indefinite header written by
	    /// WriteEnterContainer, two octets each.
	    /// </summary>
	    private static readonly byte[] s_terminator = new byte[4];

		/// <summary>Begin a container notation. Each call handles an inner and outer tag.</summary>
		public void WriteEnterContainer(Tag outer, IType type)
        {
            WriteEnterContainer(outer, type.Tag);
        }

		/// <summary>Begin a container notation. Each call handles an inner and outer tag.</summary>
        public void WriteEnterContainer(Tag outer, Tag inner)
        {
            // Both headers use indefinite lengths, so a container can be written without knowing
            // its size ahead of time.
            Encoding.Encode(this, outer.ToContainer());
            Encoding.Encode(this, Ber.Length.Indefinite);

            Encoding.Encode(this, inner.ToContainer());
            Encoding.Encode(this, Ber.Length.Indefinite);
        }

		/// <summary>End the active container notation.</summary>
		public void WriteLeaveContainer()
        {
            // Every enter call must be matched by one leave call, or the headers left open will
            // consume the bytes that follow.
            Append(s_terminator, 0, s_terminator.Length);
        }

		/// <summary>Write a leaf node with an associated type and <see cref="Tag" />.</summary>
		public void Write(Tag outer, bool value)
        {
            Write(outer, value, Traits.UniversalTraits.Boolean);
        }
        
		/// <summary>Write a leaf node with an associated type and <see cref="Tag" />.</summary>
		public void Write(Tag outer, long value)
        {
            Write(outer, value, Traits.UniversalTraits.Integer);
        }

		/// <summary>Write a leaf node with an associated type and <see cref="Tag" />.</summary>
		public void Write(Tag outer, double value)
        {
            Write(outer, value, Traits.UniversalTraits.Real);
        }

		/// <summary>Write a leaf node with an associated type and <see cref="Tag" />.</summary>
		public void Write(Tag outer, string value)
        {
            // A null string writes nothing at all, not even the tag, so a reader will see that
            // field as absent.
            if(value == null)
                return;

            Write(outer, value, Traits.UniversalTraits.UTF8String);
        }

		/// <summary>Write a leaf node with an associated type and <see cref="Tag" />.</summary>
		public void Write(Tag outer, Octets value)
        {
            Write(outer, value, Traits.UniversalTraits.Octets);
        }

		/// <summary>Write a leaf node with an associated type and <see cref="Tag" />.</summary>
		public void Write(Tag outer, RelativeObjectIdentifier value)
        {
            Write(outer, value, Traits.UniversalTraits.RelativeObjectIdentifier);
        }

        private void Write<T>(Tag outer, T value, Traits.IUniversalTraits<T> traits)
        {
            var encodedValueLen = new Length(traits.EncodedLength(value));
            // The outer length covers the inner tag, the inner length and the content; for example
            // a 1-byte tag, a 1-byte length and 3 content bytes give 5.
            var containerLength = Encoding.EncodedLength(traits.Type) +
                Encoding.EncodedLength(encodedValueLen) + encodedValueLen.Value;

            // The outer tag is written in constructed form even around a single leaf, since it
            // wraps the inner tag and length.
            Encoding.Encode(this, outer.ToContainer());
            Encoding.Encode(this, new Length(containerLength));
            Encoding.Encode(this, traits.Type);
            Encoding.Encode(this, encodedValueLen);
            traits.Encode(this, value);
        }

        int IStreamWriter.Count => Count;
        void IStreamWriter.Append(byte input) => Append(input);
        void IStreamWriter.Append(byte[] input, int offset, int length) => Append(input, offset, length);
        void IStreamWriter.Reserve(int length) => Reserve(length);

        /// <summary>
        /// A bytewise count on the amount of octets accumulated since being constructed.
        /// </summary>
        public abstract int Count { get; }
        /// <summary>
        /// Discard any internal state.
        /// </summary>
        public abstract void Discard();

        // Abstract member for the storage of encoded values.
        protected abstract void Append(byte input);
        // Abstract member for the storage of encoded values.
        protected abstract void Append(byte[] input, int offset, int length);
        // Abstract member for the storage of encoded values.
        protected abstract void Reserve(int length);
    }
}
