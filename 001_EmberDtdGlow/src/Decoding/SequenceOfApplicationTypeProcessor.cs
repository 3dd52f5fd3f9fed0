/*
 * Collects the items of a sequence of one application type into an array. Each entry whose tag is
 * CollectionItem and whose type matches creates an item processor through the supplied factory.
 * That processor's Element is added to the list at once, before the item's fields are decoded.
 * When the sequence closes, the list is handed to the assign callback and the processor is popped
 * from the context.
 */
using System;
using System.Collections.Generic;
using Ember.Ber;
using Ember.Dtd;

namespace Ember.Dtd.Glow.Decoding
{
  internal sealed class SequenceOfApplicationTypeProcessor<T,P> : IDecodedElementProcessor<Context> where T : new() where P : IElementProvider<T>
  {
    /// <summary>
    /// Called at most once, with the decoded items in arrival order.
    /// </summary>
    readonly Action<T[]> _assign;
    readonly List<T> _elements;
    readonly Func<Context,P> _newTypeProcessor;
    readonly ApplicationType _type;

    public SequenceOfApplicationTypeProcessor (Context context, ApplicationType type, Func<Context,P> newTypeProcessor, Action<T[]> assign)
    {
      _newTypeProcessor = newTypeProcessor;
      _elements = new List<T>();
      _assign = assign;
      _type = type;
      context.Push (this);
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, ApplicationType type, Context state)
    {
      if (_type == type && tag == Tags.CollectionItem) {
        _elements.Add(_newTypeProcessor(state).Element);
      }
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
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, bool value, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.LeaveContainer (Context state)
    {
      if (_elements.Count > 0) {
        // An empty sequence never calls assign, so the target property keeps whatever value it
        // had.
        _assign (_elements.ToArray());
      }
      state.Pop ();
    }

  }
}
