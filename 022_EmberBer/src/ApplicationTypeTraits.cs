using System;
using Ember.Ber.Traits;

namespace Ember.Ber
{
    /// <summary>
    /// Represents all the constructs; such as traits and a callback for handling
    /// resulting values, for handling application types of a <see cref="Decoder{TState}" />.
    /// </summary>
    /// <remarks>Use the static "Create" methods to construct helpers of
    /// this type.</remarks>
    /// <typeparam name="TState">The type of the state argument passed to the <see cref="IDecodedElementProcessor{TState}"/></typeparam>
    public sealed class ApplicationTypeTraits<TState>
    {
	    /// <summary>
	    /// Constructs a new type derived instance from the type specified.
	    /// </summary>
	    /// <typeparam name="T">The underlying system type of the <see cref="Decoder{TState}" /> stream.</typeparam>
	    /// <param name="type">The <see cref="IType"/> of the traits and callback. This value must not be null.</param>
	    /// <param name="traits">The universal traits, such as the content type itself and a 'decode' delegate to bring out values.
	    /// This value must not be null.</param>
	    /// <param name="callback">The callback to process the '<see cref="Tag"/>', '<see cref="IType"/>' and decoded content.
	    /// This value must not be null.</param>
	    /// <return>A new instance of the <see cref="ApplicationTypeTraits{TState}" />.</return>
        public static ApplicationTypeTraits<TState> Create<T>(
            IType type,
            IUniversalTraits<T> traits,
            Action<Tag, IType, T, TState, IDecodedElementProcessor<TState>> callback)
        {

            // All three arguments are checked eagerly here, because the struct built below stores
            // them unchecked and would only fail later, during decoding.
            if(type == null)
                throw new ArgumentNullException(nameof(type));
            if(traits == null)
                throw new ArgumentNullException(nameof(traits));
            if(callback == null)
                throw new ArgumentNullException(nameof(callback));

            // Only the tag of the type is kept as the lookup key; the decoder rebuilds an IType
            // from the tag when it dispatches a value.
            return new ApplicationTypeTraits<TState>(
                type.Tag,
                new ApplicationType<T>(traits, callback));
        }

	    /// <summary>
	    /// Constructs a new type derived instance specifically for a <see cref="bool"/> type,
	    /// according to the type specified.
	    /// </summary>
	    /// <param name="type">An <see cref="IType"/>. This value must not be null.</param>
	    /// <returns>A new instance of the <see cref="ApplicationTypeTraits{TState}" />.</returns>
        public static ApplicationTypeTraits<TState> CreateBoolean(IType type)
        {
            if(type == null)
                throw new ArgumentNullException(nameof(type));

            // Each typed factory forwards the decoded value straight to Leaf, so application-typed
            // values arrive just like universal ones, with the outer tag and the application type.
            return Create(type, UniversalTraits.Boolean, (tag, t, value, state, processor) =>
            {
                processor.Leaf(tag, t, value, state);
            });
        }

	    /// <summary>
	    /// Constructs a new type derived instance specifically for an <see cref="long"/> underlying integer type,
	    /// according to the type specified.
	    /// </summary>
	    /// <param name="type">An <see cref="IType"/>. This value must not be null.</param>
	    /// <returns>A new instance of the <see cref="ApplicationTypeTraits{TState}" />.</returns>
	    public static ApplicationTypeTraits<TState> CreateInteger(IType type)
        {
            if(type == null)
                throw new ArgumentNullException(nameof(type));

            return Create(type, UniversalTraits.Integer, (tag, t, value, state, processor) =>
            {
                processor.Leaf(tag, t, value, state);
            });
        }

	    /// <summary>
	    /// Constructs a new type derived instance specifically for an <see cref="ObjectIdentifier"/> type,
	    /// according to the type specified.
	    /// </summary>
	    /// <param name="type">An <see cref="IType"/>. This value must not be null.</param>
	    /// <returns>A new instance of the <see cref="ApplicationTypeTraits{TState}" />.</returns>
	    public static ApplicationTypeTraits<TState> CreateObjectIdentifier(IType type)
        {
            if(type == null)
                throw new ArgumentNullException(nameof(type));

            return Create(type, UniversalTraits.ObjectIdentifier, (tag, t, value, state, processor) =>
            {
                processor.Leaf(tag, t, value, state);
            });
        }

	    /// <summary>
	    /// Constructs a new type derived instance specifically for an <see cref="Octets"/> type,
	    /// according to the type specified.
	    /// </summary>
	    /// <param name="type">An <see cref="IType"/>. This value must not be null.</param>
	    /// <returns>A new instance of the <see cref="ApplicationTypeTraits{TState}" />.</returns>
	    public static ApplicationTypeTraits<TState> CreateOctets(IType type)
        {
            if(type == null)
                throw new ArgumentNullException(nameof(type));

            return Create(type, UniversalTraits.Octets, (tag, t, value, state, processor) =>
            {
                processor.Leaf(tag, t, value, state);
            });
        }

	    /// <summary>
	    /// Constructs a new type derived instance specifically for a <see cref="double"/> underlying real number type,
	    /// according to the type specified.
	    /// </summary>
	    /// <param name="type">An <see cref="IType"/>. This value must not be null.</param>
	    /// <returns>A new instance of the <see cref="ApplicationTypeTraits{TState}" />.</returns>
	    public static ApplicationTypeTraits<TState> CreateReal(IType type)
        {
            if(type == null)
                throw new ArgumentNullException(nameof(type));

            return Create(type, UniversalTraits.Real, (tag, t, value, state, processor) =>
            {
                processor.Leaf(tag, t, value, state);
            });
        }

	    /// <summary>
	    /// Constructs a new type derived instance specifically for an <see cref="RelativeObjectIdentifier"/> type,
	    /// according to the type specified.
	    /// </summary>
	    /// <param name="type">An <see cref="IType"/>. This value must not be null.</param>
	    /// <returns>A new instance of the <see cref="ApplicationTypeTraits{TState}" />.</returns>
	    public static ApplicationTypeTraits<TState> CreateRelativeObjectIdentifier(IType type)
        {
            if(type == null)
                throw new ArgumentNullException(nameof(type));

            return Create(type, UniversalTraits.RelativeObjectIdentifier, (tag, t, value, state, processor) =>
            {
                processor.Leaf(tag, t, value, state);
            });
        }

	    /// <summary>
	    /// Constructs a new type derived instance specifically for a <see cref="string"/> type,
	    /// with an underlying UTF-8 encoding, according to the type specified.
	    /// </summary>
	    /// <param name="type">An <see cref="IType"/>. This value must not be null.</param>
	    /// <returns>A new instance of the <see cref="ApplicationTypeTraits{TState}" />.</returns>
	    public static ApplicationTypeTraits<TState> CreateUTF8String(IType type)
        {
            if(type == null)
                throw new ArgumentNullException(nameof(type));

            return Create(type, UniversalTraits.UTF8String, (tag, t, value, state, processor) =>
            {
                processor.Leaf(tag, t, value, state);
            });
        }

        // The primitive tag.
        internal Tag Tag { get; }
        // Opaque data to store the type, and callback.
        internal IApplicationType Traits { get; }
        // Internal.
        private ApplicationTypeTraits(Tag tag, IApplicationType traits)
        {
            Tag = tag;
            Traits = traits;
        }
        // The runtime hides the underlying type (and the supplied delegate to process underlying values into an TData "leaf")
        // in an option interface type.
        internal interface IApplicationType
        {
	        // Invoked internally by the Decoder to handle a leaf Node.
            void Process(IStreamReader reader, Tag tag, IType type, int length, TState state, IDecodedElementProcessor<TState> processor);
        }

        /// <summary>
        /// As a struct held through the interface it is boxed once on creation, and the generic T
        /// stays hidden from the decoder, which only sees IApplicationType.
        /// </summary>
        private struct ApplicationType<T> : IApplicationType
        {
            private readonly IUniversalTraits<T> _traits;
            private readonly Action<Tag, IType, T, TState, IDecodedElementProcessor<TState>> _callback;

            public ApplicationType(IUniversalTraits<T> traits, Action<Tag, IType, T, TState, IDecodedElementProcessor<TState>> callback)
            {
                _traits = traits;
                _callback = callback;
            }

            public void Process(IStreamReader reader, Tag tag, IType type, int length, TState state, IDecodedElementProcessor<TState> processor)
            {
                // Decode runs before the callback, so the stream is consumed by exactly the inner
                // length even if the callback then ignores the value.
                _callback.Invoke(tag, type, _traits.Decode(reader, length), state, processor);
            }
        }
    }
}
