/*
 * Base type of every GLOW element: visitors dispatch through Accept, encoding goes through
 * IEncodable to the protected Encode, and Reparent moves an element under a new parent.
 */
using Ember.Ber;

namespace Ember.Dtd.Glow {
    public abstract class Element : IEncodable {
        public abstract TResult Accept<TState, TResult>(
            IElementVisitor<TState, TResult> visitor,
            TState                           state);

        void IEncodable.Encode(Encoder output, Tag outerTag) {
            Encode(output, outerTag);
        }

        protected abstract void Encode(Encoder output, Tag outerTag);

        internal abstract void Reparent(ElementWithChildren parent);
    }
}
