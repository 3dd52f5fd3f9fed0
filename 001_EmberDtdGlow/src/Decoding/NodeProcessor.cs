/*
 * Decodes an unqualified node. The constructor creates a Node under the given parent with
 * isQualified false and pushes itself onto the context. Entering the contents set hands the node
 * to a NodeContentProcessor. Entering the children collection hands it to an
 * ElementCollectionProcessor as the new parent. The node's number comes from an integer leaf, and
 * LeaveContainer pops the processor once the node's container closes.
 */
using System;
using Ember.Ber;
using Ember.Dtd;

namespace Ember.Dtd.Glow.Decoding
{
  internal sealed class NodeProcessor : IDecodedElementProcessor<Context>
  {

    public NodeProcessor (Context context, ElementWithChildren parent)
    {
      // The node is created with its parent already linked, before any field is decoded, so
      // callers can read Element right after construction.
      Element = new Node (parent, isQualified: false);
      context.Push (this);
    }

    public Node Element {
      get;
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, ApplicationType type, Context state)
    {
      if (type == Tags.Type.ElementCollection && tag == Tags.Node.Children) {
        new ElementCollectionProcessor (state, Element);
      }
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, UniversalType type, Context state)
    {
      if (type == UniversalType.Set && tag == Tags.Node.Contents) {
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
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, ObjectIdentifier value, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, double value, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, long value, Context state)
    {
      if (tag == Tags.Node.Number) {
        // The long leaf is narrowed to int; in an unchecked context a value beyond int range keeps
        // only its low 32 bits.
        Element.Number = (int)value;
      }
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
