/*
 * Decodes a qualified matrix. The constructor creates a Matrix with isQualified true under the
 * given parent and pushes itself onto the context. Besides contents, children and a relative-OID
 * Path, a matrix carries three universal sequences: sources, targets and connections. Each is
 * decoded by a SequenceOfApplicationTypeProcessor, which builds one item per collection entry and
 * assigns the finished array back to the matrix. LeaveContainer pops the processor.
 */
using System;
using Ember.Ber;
using Ember.Dtd;

namespace Ember.Dtd.Glow.Decoding
{
  internal sealed class QualifiedMatrixProcessor : IDecodedElementProcessor<Context>
  {

    public QualifiedMatrixProcessor (Context context, ElementWithChildren parent)
    {
      Element = new Matrix (parent, isQualified: true);
      context.Push (this);
    }

    public Matrix Element {
      get;
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, ApplicationType type, Context state)
    {

      if (tag == Tags.QualifiedMatrix.Children && type == Tags.Type.ElementCollection) {
        new ElementCollectionProcessor (state, Element);
      }
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, UniversalType type, Context state)
    {
      // The contents set is tested first. Any other universal sequence is then chosen by tag, and
      // a sequence with an unknown tag gets no processor.
      if (tag == Tags.QualifiedMatrix.Contents && type == UniversalType.Set) {
        new MatrixContentProcessor (state, Element);
      } else if (type == UniversalType.Sequence) {
        // Local copy of the matrix captured by the assignment callbacks. Each callback runs later,
        // when its sequence closes, and only if that sequence held at least one item.
        var element = Element;
        if (tag == Tags.QualifiedMatrix.Sources) {
          // Sources and targets share SignalProcessor; they differ only in the item type created
          // and the application type each entry must carry.
          new SequenceOfApplicationTypeProcessor<Source,SignalProcessor<Source>>(state, Tags.Type.Source, c => new SignalProcessor<Source> (c), result => {
            element.Sources = result;
          }
          );
        } else if (tag == Tags.QualifiedMatrix.Targets) {
          new SequenceOfApplicationTypeProcessor<Target,SignalProcessor<Target>>(state, Tags.Type.Target, c => new SignalProcessor<Target> (c), result => {
            element.Targets = result;
          }
          );
        } else if (tag == Tags.QualifiedMatrix.Connections) {
          new SequenceOfApplicationTypeProcessor<Connection,ConnectionProcessor>(state, Tags.Type.Connection, c => new ConnectionProcessor (c), result => {
            element.Connections = result;
          }
          );
        }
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
      if (tag == Tags.QualifiedMatrix.Path) {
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
