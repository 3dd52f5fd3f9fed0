/*
 * A root element carrying the outcome of a function call: the matching invocation identifier,
 * whether the call succeeded, and any result values. It cannot be reparented, and it is encoded as
 * an InvocationResult container with those three fields in that order.
 */
using Ember.Ber;
using Ember.Ber.Extensions;
using Ember.Dtd.Glow.Extensions;

namespace Ember.Dtd.Glow {
    public sealed class InvocationResult : ElementRoot {
        internal InvocationResult() {
        }

        public long? Identifier { get; set; }
        public bool? Success { get; set; }
        public Value[] Result { get; set; }

        public override TResult Accept<TState, TResult>(
            IElementVisitor<TState, TResult> visitor,
            TState                           state) {
            return visitor.Visit(this, state);
        }

        protected override void Encode(Encoder output, Tag outerTag) {
            output.WriteEnterContainer(outerTag, Tags.Type.InvocationResult);
            output.Write(Tags.InvocationResult.InvocationId, Identifier);
            output.Write(Tags.InvocationResult.Success, Success);
            output.Write(Tags.InvocationResult.Result, Result);
            output.WriteLeaveContainer();
        }
    }
}
