/*
 * Represents the top of the element tree: it has no parent, its number is 1 and its path is [1].
 * Cloning or copying it throws, so it can never be duplicated or used as template content.
 */
namespace EmberPlusView.Model
{
  using System;
  using Lanrotor.Common.Aop.ComponentModel;
  using EmberPlusView.Remote;

  [NotifyPropertyChanged]
  internal sealed class Root : ElementBase
  {
    public Root(Endpoint endpoint)
      : base(endpoint, null, 1, new[] { 1 })
    {
    }

    /// <summary>
    /// This property is write-only. Setting it hands the comparer of the given sort order to
    /// SetComparer.
    /// </summary>
    public SortOrder SortOrder
    {
      set
      {
        this.SetComparer(value.Comparer);
      }
    }

    public override ElementBase Clone(ElementBase parent)
    {
      throw new InvalidOperationException(string.Format("{0} must not be copied.", nameof(Root)));
    }

    public override void AssignPropertiesTo(ElementBase element)
    {
      throw new InvalidOperationException(string.Format("{0} must not be copied.", nameof(Root)));
    }

    public override TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state)
    {
      return visitor.Visit(this, state);
    }
  }
}
