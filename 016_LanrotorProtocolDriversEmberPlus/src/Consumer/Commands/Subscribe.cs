/*
 * Builds a subscribe request once, at construction: a root holding a Parameter at the given path
 * with a Subscribe command. The encoder passes its bytes to a callback that wraps them in a
 * StreamBuffer, and Encode returns that cached buffer.
 */
using Ember.Dtd.Glow;
using Lanrotor.Common.Io;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands
{
    public sealed class Subscribe : IEncodableMessage
    {
        private readonly StreamBuffer _buffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="Subscribe"/> class.
        /// </summary>
        /// <param name="path">
        /// The path (qualified identifier).
        /// </param>
        public Subscribe(int[] path)
        {
            Contract.ArgumentNotNull(path, "path");

            var output = default(StreamBuffer);

            Encoding.Encode(
                Root.Create(new[]
                {
                    new Parameter(
                        path,
                        new Command(CommandType.Subscribe))
                }),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            // Read after Encode returns, so it holds whatever the callback captured by then.
            _buffer = output;
        }

        StreamBuffer IEncodableMessage.Encode()
        {
            return _buffer;
        }
    }
}
