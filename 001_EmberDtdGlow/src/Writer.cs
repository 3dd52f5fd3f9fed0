using System;
using Ember.Ber;

namespace Ember.Dtd.Glow
{
    /// <summary>
    /// Glow protocol encoder.
    /// </summary>
    /// <typeparam name="TEncoder">The type of encoder used by this <see cref="T:Ember.Dtd.Glow.Writer"/>.</typeparam>
    public sealed class Writer<TEncoder> : IWriter<ElementRoot> where TEncoder : Encoder
    {
        /// <summary>
        /// Initializes a new <see cref="Writer{TOutput}"/> instance with the specified encoder.
        /// </summary>
        /// <param name="encoder">An <see cref="Encoder"/> instance.</param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="encoder"/> is <c>null</c>.
        /// </exception>
        public Writer(TEncoder encoder)
        {
            // The check runs here so that a null encoder fails at construction, not at the first
            // Encode.
            if (encoder == null) throw new ArgumentNullException("encoder");

            Encoder = encoder;
        }

        /// <summary>
        /// Gets the underlying <see cref="Encoder"/>.
        /// </summary>
        public TEncoder Encoder { get; }

        /// <summary>
        /// Encodes the specified <paramref name="root"/> into the underlying <see cref="Encoder"/>.
        /// </summary>
        /// <param name="root">An <see cref="ElementRoot"/> instance.</param>
        /// <exception cref="EncoderException">
        ///     An error occurred while encoding the specified <paramref name="root"/>.
        /// </exception>
        public void Encode(ElementRoot root)
        {
            // Whatever is already buffered is dropped first, so each Encode leaves exactly one
            // root in the encoder. Partial output from an earlier failed call is dropped too.
            Discard();

            // The root always uses Tags.Root as its outer tag.
            Encode(Encoder, Tags.Root, root);
        }

        /// <summary>
        /// Discards any data previously written to the underlying <see cref="Encoder"/>.
        /// </summary>
        public void Discard()
        {
            Encoder.Discard();
        }

        private void Encode(Encoder output, Tag outerTag, IEncodable encodable)
        {
            // A null root is rejected here with ArgumentNullException, not EncoderException, after
            // the encoder has already been discarded.
            if (encodable == null) throw new ArgumentNullException("encodable");

            encodable.Encode(output, outerTag);
        }

        /// <summary>
        /// The explicit interface members only forward, so calls made through IWriter behave the
        /// same as direct calls.
        /// </summary>
        void IWriter<ElementRoot>.Encode(ElementRoot element)
        {
            Encode(element);
        }

        void IWriter<ElementRoot>.Discard()
        {
            Discard();
        }
    }
}
