/*
 * Decodes a qualified parameter. The constructor creates a Parameter with isQualified true under
 * the given parent and pushes itself onto the context. It shares ParameterContentProcessor with
 * the unqualified parameter for the contents set, and it hands the children collection to an
 * ElementCollectionProcessor with this parameter as parent. Its location comes from a relative-OID
 * Path leaf, and LeaveContainer pops the processor.
 */
using System;
using Ember.Ber;
using Ember.Dtd;

namespace Ember.Dtd.Glow.Decoding
{
  internal sealed class QualifiedParameterProcessor : IDecodedElementProcessor<Context>
  {

    public QualifiedParameterProcessor (Context context, ElementWithChildren parent)
    {
      // The parameter is created and linked to its parent before any contents arrive, so the
      // content and children processors receive this same object.
      Element = new Parameter (parent, isQualified: true);
      context.Push (this);
    }

    public Parameter Element {
      get;
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, ApplicationType type, Context state)
    {
      if (type == Tags.Type.ElementCollection && tag == Tags.QualifiedParameter.Children) {
        new ElementCollectionProcessor (state, Element);
      }
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, UniversalType type, Context state)
    {
      if (type == UniversalType.Set && tag == Tags.QualifiedParameter.Contents) {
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
      if (tag == Tags.QualifiedParameter.Path) {
        // Stored in array form; number leaves are not read here.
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
