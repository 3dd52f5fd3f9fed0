/*
 * Fills an existing Parameter from the leaves and nested containers of its contents set. Each Leaf
 * overload matches the tag against the parameter-content tags. A tag such as Value or Default may
 * therefore arrive as a string, octets, double, long or bool, and it is wrapped in a Value of that
 * kind. Two application-typed containers are delegated: the enum map goes to a sequence processor
 * of string-integer pairs, and the stream descriptor goes to a StreamDescriptionProcessor. The
 * constructor pushes this processor onto the context and LeaveContainer pops it.
 */
using System;
using System.Linq;
using Ember.Ber;
using Ember.Dtd;

namespace Ember.Dtd.Glow.Decoding
{
  internal sealed class ParameterContentProcessor : IDecodedElementProcessor<Context>
  {
    /// <summary>
    /// Parameter supplied by the outer parameter processor; this class only assigns its fields.
    /// </summary>
    readonly Parameter _element;

    public ParameterContentProcessor (Context context, Parameter element)
    {
      _element = element;
      context.Push (this);
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, ApplicationType type, Context state)
    {

      if (tag == Tags.ParameterContents.EnumMap && type == Tags.Type.StringIntegerCollection) {
        var element = _element;
        // The callback runs when the enum-map sequence closes and is skipped when the map held no
        // pairs, so an empty map leaves Enumeration unchanged. Both the enum map and the
        // newline-separated enumeration string set Enumeration, and whichever is decoded last
        // wins.
        new SequenceOfApplicationTypeProcessor<StringIntegerPair,StringIntegerPairProcessor>(state, Tags.Type.StringIntegerPair, c => new StringIntegerPairProcessor (c), result => {
          element.Enumeration = result;
        }
        );
      } else if (tag == Tags.ParameterContents.StreamDescriptor && type == Tags.Type.StreamDescription) {
        // The descriptor returned by the new processor is attached before any of its own fields
        // have been decoded.
        _element.StreamDescriptor = new StreamDescriptionProcessor (state).Element;
      }
    }

    void IDecodedElementProcessor<Context>.EnterContainer (Tag tag, UniversalType type, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, string value, Context state)
    {

      if (tag == Tags.ParameterContents.Identifier) {
        _element.Identifier = value;
      } else if (tag == Tags.ParameterContents.Description) {
        _element.Description = value;
      } else if (tag == Tags.ParameterContents.Value) {
        _element.Value = new Value(value);
      } else if (tag == Tags.ParameterContents.Format) {
        _element.Format = value;
      } else if (tag == Tags.ParameterContents.Enumeration) {
        // The index overload of Select turns each line into a pair with its zero-based position.
        // 'Off' and 'On' separated by a newline yield ('Off', 0) and ('On', 1). An empty string
        // still yields one pair: an empty name and 0.
        var enumeration = value.Split ('\n')
                          .Select ((first, second) => new StringIntegerPair (first, second));
        _element.Enumeration = enumeration.ToArray();
      } else if (tag == Tags.ParameterContents.Formula) {
        _element.Formula = new Formula (value);
      } else if (tag == Tags.ParameterContents.Default) {
        _element.Default = new Value (value);
      } else if (tag == Tags.ParameterContents.SchemaIdentifiers) {
        _element.SchemaIdentifiers = value;
      }
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, Octets value, Context state)
    {
      if (tag == Tags.ParameterContents.Value) {
        _element.Value = new Value (value);
      } else if (tag == Tags.ParameterContents.Default) {
        _element.Default = new Value (value);
      }
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, RelativeObjectIdentifier value, Context state)
    {
      if (tag == Tags.ParameterContents.TemplateReference) {
        _element.TemplateReference = value.AsArray;
      }
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, ObjectIdentifier value, Context state)
    {
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, double value, Context state)
    {
      if (tag == Tags.ParameterContents.Value) {
        _element.Value = new Value (value);
      } else if (tag == Tags.ParameterContents.Maximum) {
        _element.Maximum = new Value (value);
      } else if (tag == Tags.ParameterContents.Minimum) {
        _element.Minimum = new Value (value);
      } else if (tag == Tags.ParameterContents.Default) {
        _element.Default = new Value (value);
      }
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, long value, Context state)
    {
      if (tag == Tags.ParameterContents.Value) {
        _element.Value = new Value (value);
      } else if (tag == Tags.ParameterContents.Maximum) {
        _element.Maximum = new Value (value);
      } else if (tag == Tags.ParameterContents.Minimum) {
        _element.Minimum = new Value (value);
      } else if (tag == Tags.ParameterContents.Access) {
        // The integer is cast to Access without a range check, so an unknown number becomes an
        // unnamed enum value; the same holds for the cast to ParameterType below.
        _element.Access = (Access)value;
      } else if (tag == Tags.ParameterContents.Factor) {
        _element.Factor = value;
      } else if (tag == Tags.ParameterContents.Default) {
        _element.Default = new Value (value);
      } else if (tag == Tags.ParameterContents.Type) {
        _element.Type = (ParameterType)value;
      } else if (tag == Tags.ParameterContents.StreamIdentifier) {
        _element.StreamIdentifier = value;
      }
    }

    void IDecodedElementProcessor<Context>.Leaf (Tag tag, IType type, bool value, Context state)
    {
      if (tag == Tags.ParameterContents.Value) {
        _element.Value = new Value (value);
      } else if (tag == Tags.ParameterContents.IsOnline) {
        _element.IsOnline = value;
      } else if (tag == Tags.ParameterContents.Default) {
        _element.Default = new Value (value);
      }
    }

    void IDecodedElementProcessor<Context>.LeaveContainer (Context state)
    {
      state.Pop ();
    }

  }
}
