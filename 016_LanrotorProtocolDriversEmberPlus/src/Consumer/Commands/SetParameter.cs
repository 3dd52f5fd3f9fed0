using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Ember.Dtd.Glow;
using Lanrotor.Common.Io;
using Lanrotor.Common.Types;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers.EmberPlus.Transform;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands
{
    using Parameter = Ember.Dtd.Glow.Parameter;

    /// <summary>
    /// Contract used to set the value of a <see cref="IParameter"/> on the provider.
    /// </summary>
    public sealed class SetParameter : IEncodableMessage<SetParameter>
    {
        /// <summary>
        /// Holds the encoded set-value request, built once during construction.
        /// </summary>
        private readonly StreamBuffer _buffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetParameter" /> class.
        /// </summary>
        /// <param name="tuples">
        /// The entities to update.
        /// </param>
        public SetParameter(IEnumerable<Tuple<int[], Variant>> tuples)
        {
            // Only the sequence is checked; a null path or value inside a tuple is not guarded
            // against here.
            Contract.ArgumentNotNull(tuples, "tuples");

            var output = default(StreamBuffer);

            // All parameters go into one root, so several values are set by a single message.
            Encoding.Encode(
                Root.Create(
                    tuples.Select(tuple => Create(tuple.Item1, tuple.Item2))),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            _buffer = output;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetParameter"/> class.
        /// </summary>
        /// <param name="parameter">
        /// The parameter to update.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        /// <param name="create">
        /// The create delegate used to create the path (qualified identifier) for the parameter.
        /// </param>
        public SetParameter(IParameter parameter, Variant value, Func<IParameter, ObjectIdentifier> create)
        {
            // All three arguments are required before any encoding starts.
            Contract.ArgumentNotNull(parameter, "parameter");
            Contract.ArgumentNotNull(value, "value");
            Contract.ArgumentNotNull(create, "create");

            var output = default(StreamBuffer);

            Encoding.Encode(
                Root.Create(new[]
                {
                    new Parameter(create(parameter).AsArray)
                    {
                        Value = Primitive.Value(value)
                    }
                }),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            _buffer = output;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetParameter" /> class.
        /// </summary>
        /// <param name="values">
        /// The entities to update.
        /// </param>
        /// <param name="create">
        /// The create.
        /// </param>
        public SetParameter(IEnumerable<Tuple<IParameter, Variant>> values, Func<IParameter, ObjectIdentifier> create)
        {
            Contract.ArgumentNotNull(values, "values");
            Contract.ArgumentNotNull(create, "create");

            var output = default(StreamBuffer);

            // The delegate runs once per tuple, in enumeration order, while encoding.
            Encoding.Encode(
                Root.Create(
                    values.Select(tuple => Create(create(tuple.Item1).AsArray, tuple.Item2))),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            _buffer = output;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetParameter" /> class.
        /// </summary>
        /// <param name="path">
        /// The path (qualified identifier) to the parameter to update.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public SetParameter(int[] path, Variant value)
        {
            Contract.ArgumentNotNull(path, "path");
            Contract.ArgumentNotNull(value, "value");


            var output = default(StreamBuffer);

            Encoding.Encode(
                Root.Create(new[]
                {
                    new Parameter(path)
                    {
                        Value = Primitive.Value(value)
                    }
                }),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            _buffer = output;
        }

        /// <summary>
        /// Inlining hint for the per-item factory used by the sequence overloads.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Element Create(int[] path, Variant value)
        {
            // Only the value is set on the parameter, so the message carries just the path and the
            // new value.
            return new Parameter(path)
            {
                Value = Primitive.Value(value)
            };
        }

        StreamBuffer IEncodableMessage.Encode()
        {
            return _buffer;
        }
    }
}
