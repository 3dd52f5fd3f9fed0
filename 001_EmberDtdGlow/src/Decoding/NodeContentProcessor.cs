/*
 * Fills the identifier, description, schema identifiers, template reference and online and root
 * flags of an existing Node from the leaves of its contents set. The node's outer processor
 * creates it on entering that set. The constructor pushes it onto the context and LeaveContainer
 * pops it, so it handles events only between those two points. Leaves with other tags or value
 * types are ignored.
 */
using Ember.Ber;
using Ember.Dtd;

namespace Ember.Dtd.Glow.Decoding
{
  internal sealed class NodeContentProcessor : IDecodedElementProcessor<Context>
  {
    /// <summary>
    /// Node supplied by the outer processor, which keeps it as its Element; this class only assigns
    /// its fields.
    /// </summary>
    readonly Node _element;

    public NodeContentProcessor (Context context, Node element)
    {
      _element = element;
      context.Push (this);
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, ApplicationType type, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, UniversalType type, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, string value, Context state)
    {
      if (tag == Tags.NodeContents.Identifier) {
        _element.Identifier = value;
      } else if (tag == Tags.NodeContents.Description) {
        _element.Description = value;
      } else if (tag == Tags.NodeContents.SchemaIdentifiers) {
        _element.SchemaIdentifiers = value;
      }
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, Octets value, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, RelativeObjectIdentifier value, Context state)
    {
      if (tag == Tags.NodeContents.TemplateReference) {
        // Only the array form of the relative OID is kept.
        _element.TemplateReference = value.AsArray;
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
      if (tag == Tags.NodeContents.IsOnline) {
        _element.IsOnline = value;
      } else if (tag == Tags.NodeContents.IsRoot) {
        _element.IsRoot = value;
      }
    }

    void IDecodedElementProcessor<Context>.LeaveContainer (Context state)
    {
      // Closing the contents set removes this processor, handing events back to the processor
      // below it on the context.
      state.Pop ();
    }

  }
}
