/*
 * Holds a function call's identifier and argument values and encodes them in an Invocation
 * container.
 */
using Ember.Ber;
using Ember.Ber.Extensions;
using Ember.Dtd.Glow.Extensions;

namespace Ember.Dtd.Glow {
    public sealed class Invocation : IEncodable {
        public Invocation(int identifier, Value[] arguments) {
            Identifier = identifier;
            Arguments = arguments;
        }

        /// <summary>
        /// Leaves Identifier and Arguments null; the public constructor widens its int identifier
        /// into the long? property.
        /// </summary>
        internal Invocation() {
        }

        public long? Identifier { get; set; }
        public Value[] Arguments { get; set; }

        void IEncodable.Encode(Encoder output, Tag outerTag) {
            output.WriteEnterContainer(outerTag, Tags.Type.Invocation);
            output.Write(Tags.Invocation.InvocationId, Identifier);
            output.Write(Tags.Invocation.Arguments, Arguments);
            output.WriteLeaveContainer();
        }
    }
}
