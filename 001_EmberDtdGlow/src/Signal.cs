#region Using Directives

using Ember.Ber;
using Ember.Ber.Extensions;

#endregion

namespace Ember.Dtd.Glow
{
  /// <summary>
  ///   Describes an abstract signal. A signal references a value of any type by its number.
  /// </summary>
  public class Signal : IEncodable
  {
    /// <summary>
    ///   Initializes a new instance of the <see cref="Signal"/> class with the specified tag type.
    /// </summary>
    /// <param name="type">
    ///   The tag type.
    /// </param>
    protected Signal(IType type)
    {
      // The type tag is fixed here by the subclass, Source or Target, and decides which container
      // Encode writes.
      Type = type;
    }

    /// <summary>
    ///   Gets or sets the signal number.
    /// </summary>
    public long? Number
    {
      get;
      set;
    }

    internal IType Type
    {
      get;
    }

    void IEncodable.Encode(Encoder output, Tag outerTag)
    {
      output.WriteEnterContainer(outerTag, Type);

      // The number is the only field, written inside the container typed at construction. A signal
      // made without a number leaves it null.
      output.Write(Tags.Signal.Number, Number);

      output.WriteLeaveContainer();
    }
  }
}
