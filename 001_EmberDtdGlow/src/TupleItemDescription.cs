#region Using Directives

using Ember.Ber;
using Ember.Dtd.Glow.Extensions;

#endregion

namespace Ember.Dtd.Glow
{
  /// <summary>
  ///   Represents the GLOW DTD TupleItemDescription.
  /// </summary>
  public sealed class TupleItemDescription : IEncodable
  {
    /// <summary>
    ///   Gets or sets the parameter type.
    /// </summary>
    public ParameterType? Type
    {
      // Both properties have public setters and stay null until they are assigned.
      get;
      set;
    }

    /// <summary>
    ///   Gets or sets the name.
    /// </summary>
    public string Name
    {
      get;
      set;
    }

    void IEncodable.Encode(Encoder output, Tag outerTag)
    {
      output.WriteEnterContainer(outerTag, Tags.Type.TupleItemDescription);

      // Type is written before Name, inside a TupleItemDescription container.
      output.Write(Tags.TupleItemDescription.Type, Type);
      output.Write(Tags.TupleItemDescription.Name, Name);

      output.WriteLeaveContainer();
    }
  }
}
