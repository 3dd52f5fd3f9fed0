/*
 * Decodes a qualified node. The constructor creates a Node with isQualified true under the given
 * parent and pushes itself onto the context. Its contents set is filled by the same
 * NodeContentProcessor the unqualified node uses. Its children collection goes to an
 * ElementCollectionProcessor with this node as parent, and a relative-OID leaf gives its Path
 * instead of a number. LeaveContainer pops the processor.
 */
using System;
using Ember.Ber;
using Ember.Dtd;

namespace Ember.Dtd.Glow.Decoding
{
  internal sealed class QualifiedNodeProcessor : IDecodedElementProcessor<Context>
  {

    public QualifiedNodeProcessor (Context context, ElementWithChildren parent)
    {
      Element = new Node (parent, isQualified: true);
      context.Push (this);
    }

    public Node Element {
      get;
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, ApplicationType type, Context state)
    {
      if (type == Tags.Type.ElementCollection && tag == Tags.QualifiedNode.Children) {
        new ElementCollectionProcessor (state, Element);
      }
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, UniversalType type, Context state)
    {
      if (type == UniversalType.Set && tag == Tags.QualifiedNode.Contents) {
        new NodeContentProcessor (state, Element);
      }
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, string value, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, Octets value, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, RelativeObjectIdentifier value, Context state)
    {
      if (tag == Tags.QualifiedNode.Path) {
        // The path is kept in the relative OID's array form; integer leaves, including any number,
        // are ignored for qualified nodes.
        Element.Path = value.AsArray;
      }
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, ObjectIdentifier value, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, double value, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, long value, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, bool value, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.LeaveContainer (Context state)
    {
      state.Pop ();
    }

  }
}
