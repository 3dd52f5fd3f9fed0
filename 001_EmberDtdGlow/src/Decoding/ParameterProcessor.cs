/*
 * Decodes an unqualified parameter. The constructor creates a Parameter under the given parent
 * with isQualified false and pushes itself onto the context. Its contents set goes to a
 * ParameterContentProcessor, and its children collection goes to an ElementCollectionProcessor
 * with the parameter as parent. An integer leaf gives its number, and LeaveContainer pops the
 * processor when the parameter's container closes.
 */
using System;
using Ember.Ber;
using Ember.Dtd;

namespace Ember.Dtd.Glow.Decoding
{
  internal sealed class ParameterProcessor : IDecodedElementProcessor<Context>
  {

    public ParameterProcessor (Context context, ElementWithChildren parent)
    {
      Element = new Parameter (parent, isQualified: false);
      context.Push (this);
    }

    public Parameter Element {
      get;
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, ApplicationType type, Context state)
    {
      // Both the item type and the Children tag must match; a collection under any other tag gets
      // no processor here.
      if (type == Tags.Type.ElementCollection && tag == Tags.Parameter.Children) {
        new ElementCollectionProcessor (state, Element);
      }
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, UniversalType type, Context state)
    {
      if (type == UniversalType.Set && tag == Tags.Parameter.Contents) {
        new ParameterContentProcessor (state, Element);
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
      if (tag == Tags.Parameter.Number) {
        // Narrowed from long to int in the same way as the node number in NodeProcessor.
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
