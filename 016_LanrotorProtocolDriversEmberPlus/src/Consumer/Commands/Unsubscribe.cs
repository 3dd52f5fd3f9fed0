/*
 * Mirrors Subscribe but sends an Unsubscribe command: the request is encoded when the object is
 * built, so a null path fails before any encoding, and sending it later costs no further work.
 */
using Ember.Dtd.Glow;
using Lanrotor.Common.Io;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands
{
    public sealed class Unsubscribe : IEncodableMessage
    {
        private readonly StreamBuffer _buffer;

        /// <summary>
        /// Initializes a new instance of the <see cref="Unsubscribe"/> class.
        /// </summary>
        /// <param name="path">
        /// The path (qualified identifier).
        /// </param>
        public Unsubscribe(int[] path)
        {
            Contract.ArgumentNotNull(path, "path");

            var output = default(StreamBuffer);

            Encoding.Encode(
                Root.Create(new[]
                {
                    new Parameter(
                        path,
                        new Command(CommandType.Unsubscribe))
                }),
                (buffer, offset, length) => { output = StreamBuffer.From(buffer, offset, length); });

            _buffer = output;
        }

        /// <summary>
        /// Returns the buffer fixed in the constructor; repeated calls give the same instance.
        /// </summary>
        StreamBuffer IEncodableMessage.Encode()
        {
            return _buffer;
        }
    }
}
