/*
 * Decodes a qualified function. The constructor creates a Function with isQualified true under the
 * given parent and pushes itself onto the context. Unlike the unqualified processors it reads no
 * number; its location comes from a relative-OID Path leaf. Contents go to a
 * FunctionContentProcessor and children to an ElementCollectionProcessor with the function as
 * parent. LeaveContainer pops the processor.
 */
using System;
using Ember.Ber;
using Ember.Dtd;

namespace Ember.Dtd.Glow.Decoding
{
  internal sealed class QualifiedFunctionProcessor : IDecodedElementProcessor<Context>
  {

    public QualifiedFunctionProcessor (Context context, ElementWithChildren parent)
    {
      Element = new Function (parent, isQualified: true);
      context.Push (this);
    }

    public Function Element {
      get;
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, ApplicationType type, Context state)
    {
      // Tag and type must both match; other application containers get no processor from here.
      if (tag == Tags.QualifiedFunction.Children && type == Tags.Type.ElementCollection) {
        new ElementCollectionProcessor (state, Element);
      }
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, UniversalType type, Context state)
    {
      if (tag == Tags.QualifiedFunction.Contents && type == UniversalType.Set) {
        new FunctionContentProcessor (state, Element);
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
      if (tag == Tags.QualifiedFunction.Path) {
        // The full path is stored as the relative OID's array form rather than as a single number.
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
