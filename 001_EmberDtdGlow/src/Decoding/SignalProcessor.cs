/*
 * Builds one Signal-derived item, such as a matrix source or target, for a sequence processor. The
 * constructor creates a new T and pushes itself onto the context. The only field read is the
 * signal number, taken from an integer leaf. It implements IElementProvider so a sequence
 * processor can take its Element right after construction, and LeaveContainer pops it.
 */
using Ember.Ber;
using Ember.Dtd;

namespace Ember.Dtd.Glow.Decoding
{
  internal sealed class SignalProcessor<T> : IDecodedElementProcessor<Context>, IElementProvider<T> where T : Signal, new()
  {
    public SignalProcessor (Context context)
    {
      Element = new T();
      context.Push (this);
    }

    public T Element {
      get;
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, ApplicationType type, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, UniversalType type, Context state)
    {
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
      if (tag == Tags.Signal.Number) {
        // Stored as the full long with no narrowing, unlike the node and parameter numbers.
        Element.Number = value;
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
