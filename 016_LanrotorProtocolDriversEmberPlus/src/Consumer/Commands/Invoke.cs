using System.Linq;
using System;
using Ember.Dtd.Glow;
using Lanrotor.Common.Io;
using Lanrotor.Common.Types;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers.EmberPlus.Transform;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands
{
    using Function = Ember.Dtd.Glow.Function;

    /// <summary>
    /// Contract used to invoke a Function.
    /// </summary>
    public sealed class Invoke : IEncodableMessage<Invoke>
    {
        private readonly StreamBuffer _buffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="Invoke"/> class.
        /// </summary>
        /// <param name="path">
        /// The path (qualified identifier) of the function.
        /// </param>
        /// <param name="invocationId">
        /// The invocation identifier.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        public Invoke(int[] path, int invocationId, Variant[] arguments)
        {
            // Arguments must be non-null, but an empty array still encodes an invocation with no
            // arguments.
            Contract.ArgumentNotNull(path, "path");
            Contract.ArgumentNotNull(arguments, "arguments");

            _buffer = Create(path, invocationId, arguments);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Invoke"/> class.
        /// </summary>
        /// <param name="entity">
        /// The instance of the function.
        /// </param>
        /// <param name="invocationId">
        /// The invocation identifier.
        /// </param>
        /// <param name="arguments">
        /// The arguments.
        /// </param>
        /// <param name="create">
        /// The function used to create the qualified identifier for the function.
        /// </param>
        public Invoke(IFunction entity, int invocationId, Variant[] arguments, Func<IFunction, ObjectIdentifier> create)
        {
            Contract.ArgumentNotNull(entity, "entity");
            Contract.ArgumentNotNull(arguments, "arguments");
            Contract.ArgumentNotNull(create, "create");

            // The delegate supplies the function's qualified identifier; its result is used as the
            // path.
            _buffer = Create(create(entity).AsArray, invocationId, arguments);
        }

        /// <summary>
        /// Shared by both constructors so that the two paths encode the same invocation.
        /// </summary>
        private static StreamBuffer Create(int[] path, int invocationId, Variant[] arguments)
        {
            var output = default(StreamBuffer);

            Encoding.Encode(
                Root.Create(new[]
                {
                    new Function(path, new Command(CommandType.Invoke, new Invocation(
                        invocationId,
                        arguments.Select(argument => Primitive.Value(argument)).ToArray())))
                }),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            return output;
        }

        StreamBuffer IEncodableMessage.Encode()
        {
            return _buffer;
        }
    }
}
