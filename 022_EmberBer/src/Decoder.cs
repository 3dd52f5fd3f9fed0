using System;
using System.Collections.Generic;
using System.Linq;
using Ember.Ber.Traits;

namespace Ember.Ber
{
    /// <summary>
    /// A generic, passive, BER stream parser with state for the callback. The
    /// correct usage involves:
    /// 1. Construct once with a keyed <see cref="ApplicationType" /> dictionary, and a
    /// <see cref="IDecodedElementProcessor{TState}" /> callback.
    /// 2. Stream some octets into <see cref="Parse(byte,TState)" /> to accumulate
    /// 3. Call <see cref="Discard"/> Explicitly should you wish to stop the parse mid-stream.
    /// </summary>
    /// <typeparam name="TState">The context state type, e.g for a Session and the resulting Container.</typeparam>
    public sealed class Decoder<TState>
    {
        /// <summary>
        /// Every incoming byte is buffered here until the current tag, length or value is complete,
        /// then decoded and discarded.
        /// </summary>
        private readonly Impl.BinaryStream _stream = new Impl.BinaryStream(64);
        private readonly Stack<Container> _containers = new Stack<Container>(16);
        private readonly Dictionary<Tag, ApplicationTypeTraits<TState>.IApplicationType> _customTraits;
        private readonly CurrentNode _current = new CurrentNode();
        private readonly IDecodedElementProcessor<TState> _processor;
        // Parse state tracking.
        private ParseState _state;
        private int _bytesParsed;
        private int _bytesExpected;

        /// <summary>
        /// Constructs a new <see cref="Decoder{TState}" />
        /// </summary>
        /// <exception cref="ArgumentNullException"><paramref name="processor"/> was <c>null</c></exception>
        /// <param name="processor">The decoded element callback delegate.</param>
        /// <param name="tagging">The tagging mode. Default is <see cref="Tagging.Explicit"/>.</param>
        /// <param name="customTypeTraits">An optional set of custom <see cref="ApplicationTypeTraits{TState}" /></param>
        public Decoder(IDecodedElementProcessor<TState> processor, Tagging tagging = Ber.Tagging.Explicit,
            params ApplicationTypeTraits<TState>[] customTypeTraits)
        {
            if(processor == null)
                throw new ArgumentNullException(nameof(processor));

            Tagging = tagging;
            _processor = processor;
            // ToDictionary throws on a duplicate tag, so two traits registered for the same tag
            // fail at construction rather than silently overriding each other.
            _customTraits = customTypeTraits == null
                ? new Dictionary<Tag, ApplicationTypeTraits<TState>.IApplicationType>()
                    : customTypeTraits.ToDictionary(holder => holder.Tag, holder => holder.Traits);
        }

        /// <summary>
        /// The <see cref="Tagging" /> mode of this decoder; whether implicit or explicit.
        /// </summary>
        public Tagging Tagging { get; }

        /// <summary>
        /// Flushes internal state (such as the incomplete stream, containers).
        /// </summary>
        public void Discard()
        {
            _current.Discard();
            _containers.Clear();
            // This resets the byte counters and returns to expecting an outer tag, so the next
            // byte is read as the start of a new element.
            Discard(ParseState.OuterTag);
        }

	    /// <summary>
	    /// Provide a buffer of bytes to process.
	    /// </summary>
	    /// <param name="buffer">The buffer to load.</param>
	    /// <param name="offset">The hint where to start examining.</param>
	    /// <param name="length">The number of bytes to examine.</param>
	    /// <param name="state">State to associate with the streaming operation.</param>
        public void Parse(byte[] buffer, int offset, int length, TState state)
        {
            for(var i = 0; i < length; ++i)
            {
                // Each byte goes through the single-byte path, so a message may be split across
                // calls at any point and still parse the same.
                Parse(buffer[offset + i], state);
            }
        }

	    /// <summary>
	    /// Provide a buffer of bytes to process.
	    /// </summary>
	    /// <param name="input">The buffer to load.</param>
	    /// <param name="state">State to associate with the streaming operation.</param>
		public void Parse(byte input, TState state)
        {
            _stream.Write(input);
            var ended = false;
            var container = ContainerOrNull;
            // Every byte read, whether header or content, advances the innermost container's
            // cursor, which is how its definite length is tracked.
            container?.Seek();

            switch(_state)
            {
                case ParseState.OuterTag:
                case ParseState.InnerTag:
                    ended = ParseTag(input, state);
                    break;
                case ParseState.OuterLength:
                case ParseState.InnerLength:
                    ended = ParseLength(input, state);
                    break;
                case ParseState.Value:
                    ended = ParseValue(input, state);
                    break;
                case ParseState.Terminator:
                    ended = ParseTerminator(input, state);
                    break;
            }

            // Several nested containers can end on the same byte, so closing repeats until a
            // container is still open.
            while((container = ContainerOrNull) != null && container.IsEndOfFile)
            {
                // A container that reaches its length in the middle of a tag, length or value
                // means the declared lengths disagree with the content.
                if(!ended)
                    throw new DecodingException("Unexpected end of container.");

                LeaveContainer(state);
            }
        }

        private Container ContainerOrNull => _containers.Count > 0 ? _containers.Peek() : null;

        private void Discard(ParseState state)
        {
            _state = state;
            _stream.Discard();
            _bytesParsed = 0;
            _bytesExpected = 0;
        }

        private bool ParseTag(byte input, TState state)
        {
            // A zero octet where a tag should start is taken as the first byte of an
            // end-of-contents marker, not as a tag.
            if(input == 0 && _bytesParsed == 0)
            {
                Discard(ParseState.Terminator);
                return false;
            }

            // A tag is complete after one byte when its low five bits are not all set; otherwise
            // it ends at the first follow-on byte with the high bit clear.
            if((_bytesParsed == 0 && (input & 0x1F) != 0x1F) || (_bytesParsed >= 1 && (input & 0x80) == 0))
            {
                // If the last octet, or we don't run follow-on octets..
                if(_state == ParseState.OuterTag)
                {
                    // In explicit mode the outer tag is reduced to its primitive form, whereas in
                    // implicit mode it is kept as read so its constructed bit can mark a
                    // container.
                    _current.OuterTag = Ber.Tagging.Explicit == Tagging
                        ? Ber.Traits.Tag.Decode(_stream).ToPrimitive()
                        : Ber.Traits.Tag.Decode(_stream);
                    Discard(ParseState.OuterLength);
                }
                else if(_state == ParseState.InnerTag)
                {
                    _current.InnerTag = Ber.Traits.Tag.Decode(_stream);
                    Discard(ParseState.InnerLength);
                }
            }
            else
            {
                ++_bytesParsed;
            }

            return false;
        }
        // -> invoked when the current tag is outer or implicit.
        private bool DecodeOuterLength(TState state)
        {
            var outerLength = Ber.Traits.Length.Decode(_stream);
            // A zero length means there is no content, so the element can be completed without a
            // Value phase.
            var ended = outerLength.Value == 0;
            _current.OuterLength = outerLength;

            switch(Tagging)
            {
                case Tagging.Implicit:
                    // In implicit mode no second tag and length follow, so the outer pair also
                    // serves as the inner pair.
                    _current.InnerLength = _current.OuterLength;
                    _current.InnerTag = _current.OuterTag;

                    OnTagLengthReady(ended, state);
                    return ended;
                default:
                    Discard(ParseState.InnerTag);
                    break;
            }

            return false;
        }
        // -> invoked when the current tag is inner.
        private bool DecodeInnerLength(bool outerEnded, TState state)
        {
            var innerLength = Ber.Traits.Length.Decode(_stream);
            var innerEnded = innerLength.Value == 0;
            _current.InnerLength = innerLength;

            OnTagLengthReady(innerEnded, state);
            return innerEnded;
        }

        private void OnTagLengthReady(bool isContentReady, TState state)
        {
            if(_current.IsContainer)
            {
                Discard(ParseState.OuterTag);
                EnterContainer(state);

                // The inner length is stored as the container's length, which is negative when
                // indefinite; that case ends on the terminator instead of on the count.
                _containers.Push(new Container(_current.OuterTag.Value,
                        _current.InnerTag.Value, _current.InnerLength.Value.Value));

                // The header is cleared once pushed, so the first child starts from empty state.
                _current.Discard();
                return;
            }

            if(isContentReady)
            {
                DecodeLeaf(state);
                return;
            }

            Discard(ParseState.Value);
        }

        private bool ParseLength(byte input, TState state)
        {
            // Initialize the count expectation.
            if(_bytesExpected == 0)
            {
                // In a long-form length the low seven bits count the follow-on octets, so 0x82
                // means 1 + 2 = 3 bytes; a short-form length is one byte.
                _bytesExpected = (input & 0x80) != 0 ? 1 + (input & 0x7F) : 1;
            }

            ++_bytesParsed;

            if(_bytesParsed == _bytesExpected)
            {
                // In implicit mode the outer is the inner.
                if(_state == ParseState.OuterLength)
                    return DecodeOuterLength(state);

                // In explicit mode the inner length is determined last.
                if(_state == ParseState.InnerLength)
                    return DecodeInnerLength(true, state);
            }

            return false;
        }

        private bool ParseValue(byte input, TState state)
        {
            if(_bytesParsed == 0)
            {
                // The expected count is taken only on the first content byte, because
                // _bytesExpected still holds the length byte count until then.
                _bytesExpected = _current.InnerLength.Value.Value;
            }

            ++_bytesParsed;

            if(_bytesParsed != _bytesExpected)
            {
                return false;
            }

            DecodeLeaf(state);
            return true;
        }

        private bool ParseTerminator(byte input, TState state)
        {
            if(input != 0)
            {
                throw new DecodingException("Invalid terminator. The byte must be zero.");
            }

            var current = ContainerOrNull;
            if(current == null)
            {
                throw new DecodingException("Unexpected terminator. No inner container.");
            }

            if(current.Length != Length.Indefinite.Value)
            {
                throw new DecodingException("Unexpected terminator. The current container has a well known length.");
            }

            ++_bytesParsed;
            // The counter starts at zero when the first zero octet switches into this state. In
            // explicit mode it reaches 3 after three more bytes, which matches the 4-byte terminator
            // the encoder writes (one for each of the two headers). In implicit mode there is a
            // single header, so its 2-byte terminator ends when the counter reaches 1.
            if(_bytesParsed == (Ber.Tagging.Implicit == Tagging ? 1 : 3))
            {
                // Fixing the length at the current cursor turns the indefinite container into a
                // finished definite one, which IsEndOfFile then reports.
                current.Length = current.Cursor;
                return true;
            }

            return false;
        }

        private void DecodeLeaf(TState state)
        {
            var outer = _current.OuterTag.Value;
            var inner = _current.InnerTag.Value;
            var innerLength = _current.InnerLength.Value;

            // A universal inner tag with an unlisted number produces no callback, and its content
            // is dropped along with the buffer.
            if(inner.Class == Class.Universal)
            {
                if(inner.Number == UniversalType.Boolean.Value)
                {
                    _processor.Leaf(outer, UniversalType.Boolean, Decoding.DecodeBoolean(_stream, innerLength), state);
                }
                else if(inner.Number == UniversalType.Integer.Value)
                {
                    _processor.Leaf(outer, UniversalType.Integer, Decoding.DecodeInteger(_stream, innerLength), state);
                }
                else if(inner.Number == UniversalType.Real.Value)
                {
                    _processor.Leaf(outer, UniversalType.Real, Decoding.DecodeReal(_stream, innerLength), state);
                }
                else if(inner.Number == UniversalType.UTF8String.Value)
                {
                    _processor.Leaf(outer, UniversalType.UTF8String, Decoding.DecodeUTF8String(_stream, innerLength), state);
                }
                else if(inner.Number == UniversalType.OctetString.Value)
                {
                    _processor.Leaf(outer, UniversalType.OctetString, Decoding.DecodeOctets(_stream, innerLength), state);
                }
                else if(inner.Number == UniversalType.ObjectIdentifier.Value)
                {
                    _processor.Leaf(outer, UniversalType.ObjectIdentifier, Decoding.DecodeObjectIdentifier(_stream, innerLength), state);
                }
                else if(inner.Number == UniversalType.RelativeOid.Value)
                {
                    _processor.Leaf(outer, UniversalType.RelativeOid, Decoding.DecodeRelativeObjectIdentifier(_stream, innerLength), state);
                }
            }
            else
            {
                ApplicationTypeTraits<TState>.IApplicationType context = null;
                // An application tag that has no registered traits is skipped in the same way,
                // with no callback and no error.
                if(_customTraits.TryGetValue(inner, out context))
                {
                    context.Process(_stream, outer, new ApplicationType(inner), innerLength.Value, state, _processor);
                }
            }

            _current.Discard();
            Discard(ParseState.OuterTag);
        }

        private void LeaveContainer(TState state)
        {
            Discard(ParseState.OuterTag);

            // Pop the "endOfContents" case (Tag: 0, Length: 0).
            // We don't don't directly notify the terminator.
            var current = ContainerOrNull;
            if(current != null)
            {
                // The finished container's header is copied back first so its total size can be
                // passed on to the parent below.
                _current.AssignFrom(current);
                _containers.Pop();
                _processor.LeaveContainer(state);

                // Move the innner length to the parent.
                current = ContainerOrNull;
                if(current != null)
                {
                    // The parent's cursor has not yet counted the bytes of this child, so they are
                    // added in one step when the child closes.
                    current.Seek(_current.InnerLength.Value.Value);
                }

                _current.Discard();
            }
        }

        private void EnterContainer(TState state)
        {
            // Set of classes UNIVERSAL type.
            // Done like this to make the interface easier.
            var inner = _current.InnerTag.Value;
            if(inner.Class == Class.Universal)
            {
                _processor.EnterContainer(_current.OuterTag.Value, new UniversalType(inner), state);
                return;
            }

            _processor.EnterContainer(_current.OuterTag.Value, new ApplicationType(inner), state);
        }

        private sealed class Container
		{
			// "Implicit" on which level stuff gets decoded.
            private int _cursor;

            public Container(Tag outer, Tag inner, int length)
            {
                OuterTag = outer;
                InnerTag = inner;
                Length = length;
            }

            public Tag OuterTag { get; }
            public Tag InnerTag { get; }
            public int Length { get; set; }

            public int Cursor => _cursor;

            public bool IsEndOfFile
            { 
                get
                {
                    if(_cursor >= Length)
                    {
                        // An indefinite container never reports an end from its cursor; only the
                        // terminator can set a real length for it.
                        return Length != Ber.Length.Indefinite.Value;
                    }

                    return false;
                }
            }

            public void Seek(int amount = 1)
            {
                _cursor += amount;
            }
        }

        private sealed class CurrentNode
        {
            public Tag? OuterTag { get; set; }
            public Tag? InnerTag { get; set; }
            public Length? OuterLength { get; set; }
            public Length? InnerLength { get; set; }
            /// <summary>
            /// This reads InnerTag without a null check, so it may only be used once the inner tag
            /// has been decoded.
            /// </summary>
            public bool IsContainer => InnerTag.Value.IsContainer;

            public void AssignFrom(Container other)
            {
                OuterTag = other.OuterTag;
                // ToContainer restores the constructed form of the inner tag.
                InnerTag = other.InnerTag.ToContainer();
                InnerLength = new Length(other.Length);
            }

            public void Discard()
            {
                OuterTag = null;
                InnerTag = null;
                OuterLength = null;
                InnerLength = null;
            }
        }

        // Helper values for transition states. The BER scheme is well
        // formed, so they're pretty easy to understand if you account
        // for whether encoding is in 'implicit' or 'explicit' mode.
        private enum ParseState
        {
            OuterTag,
            OuterLength,
            /// <summary>
            /// Implicit mode skips both inner states, going straight from the outer length to
            /// either the content or a new container.
            /// </summary>
            InnerTag,  // Explicit only.
            InnerLength, // Explicit only.
            Value,
            /// <summary>
            /// End of an indefinite container: four zero octets in explicit mode (outer and inner
            /// header), two in implicit mode (one header).
            /// </summary>
            Terminator
        }
	}
}
