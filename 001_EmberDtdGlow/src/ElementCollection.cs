/*
 * A root element that holds a flat array of top-level elements and encodes them as one
 * RootElementCollection under the caller's tag.
 */
using System.Collections.Generic;
using System.Linq;
using Ember.Ber;
using Ember.Dtd.Glow.Extensions;

namespace Ember.Dtd.Glow {
    public sealed class ElementCollection : ElementRoot {
        internal ElementCollection(IEnumerable<Element> elements = null) {
            if (elements == null) return;

            // ToArray copies the sequence, so later changes to the source do not affect Elements;
            // with null input Elements stays null.
            Elements = elements.ToArray();
        }

        public Element[] Elements { get; internal set; }

        public override TResult Accept<TState, TResult>(
            IElementVisitor<TState, TResult> visitor,
            TState                           state) {
            return visitor.Visit(this, state);
        }

        protected override void Encode(
            Encoder output,
            Tag     outerTag) {
            output.Write(
                outerTag,
                Elements,
                Tags.Type.RootElementCollection
            );
        }
    }
}
