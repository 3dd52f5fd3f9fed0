/*
 * Base type for root elements; Reparent always throws, so a root can never be moved under a
 * parent.
 */
using System;

namespace Ember.Dtd.Glow {
    public abstract class ElementRoot : Element {
        internal ElementRoot() {
        }

        internal sealed override void Reparent(ElementWithChildren parent) {
            throw new InvalidOperationException("Reparent() must not be called.");
        }
    }
}
