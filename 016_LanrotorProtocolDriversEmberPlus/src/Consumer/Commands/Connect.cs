using System;
using System.Collections.Generic;
using System.Linq;
using Ember.Dtd.Glow;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Io;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers.EmberPlus.Transform;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands
{
    using Matrix = Ember.Dtd.Glow.Matrix;
    using Connection = Ember.Dtd.Glow.Connection;

    /// <summary>
    /// Encodes a matrix connection request once at construction, so every call to Encode hands out
    /// the same buffer.
    /// </summary>
    public sealed class Connect : IEncodableMessage
    {
        private readonly StreamBuffer _buffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="Connect"/> class.
        /// </summary>
        /// <param name="path">
        /// The path (qualified identifier) to the matrix.
        /// </param>
        /// <param name="target">
        /// The target.
        /// </param>
        /// <param name="sources">
        /// The sources.
        /// </param>
        /// <param name="type">
        /// The type.
        /// </param>
        public Connect(int[] path, int target, int[] sources, ConnectionOperationType type)
        {
            // Target and sources are not checked here; only the matrix path is required.
            Contract.ArgumentNotNull(path, "path");

            var output = default(StreamBuffer);

            // Encoding calls the callback with the finished bytes, and the buffer is copied out of
            // it into output before Encode returns.
            Encoding.Encode(
                Root.Create(new[]
                {
                    new Matrix(path)
                    {
                        // A single connection entry under the matrix, with the operation taken
                        // from the given type.
                        Connections = new[]
                        {
                            new Connection
                            {
                                Target = target,
                                Sources = sources,
                                Operation = Primitive.ConnectionOperation(type)
                            }
                        }
                    }
                }),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            // If the callback is never invoked, output stays at its default and that is what gets
            // stored.
            _buffer = output;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Connect"/> class.
        /// </summary>
        /// <param name="path">
        /// The path (qualified identifier) to the matrix.
        /// </param>
        /// <param name="operations">
        /// The connection operations to perform.
        /// </param>
        public Connect(int[] path, IEnumerable<ConnectionOperation> operations)
        {
            Contract.ArgumentNotNull(path, "path");

            var output = default(StreamBuffer);

            Encoding.Encode(
                Root.Create(new[]
                {
                    new Matrix(path)
                    {
                        // Operations are read here, once, during construction; later changes to
                        // the sequence do not affect the message. A null sequence is not guarded
                        // against.
                        Connections = operations
                            .Select(operation =>
                                new Connection
                                {
                                    Target = operation.Target,
                                    Sources = operation.Sources.AsArray(),
                                    Operation = Primitive.ConnectionOperation(operation.Type)
                                }
                            ).ToArray()
                    }
                }),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            _buffer = output;
        }

        /// <summary>
        /// Explicit implementation, so the buffer is reachable only through the message interface.
        /// </summary>
        StreamBuffer IEncodableMessage.Encode()
        {
            return _buffer;
        }
    }
}
