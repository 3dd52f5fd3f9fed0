/*
 * Represents an Ember+ template: an element whose single child holds properties and descendants
 * that can be copied onto another element. The constructor marks the template before Update runs
 * and passes the Glow template element to a RootHolder's Walk. ApplyToElement first lets the child
 * fill the target's unset properties through AssignPropertiesTo. It then clones the child's
 * descendants beneath the target.
 */
namespace EmberPlusView.Model
{
  using System;
  using System.Linq;
  using EmberPlusView.Model.Extensions;
  using EmberPlusView.Remote;
  using Lanrotor.Common.Aop.ComponentModel;
  using Lanrotor.Common.Validation;

  [NotifyPropertyChanged]
  internal sealed class Template : ElementBase
  {
    public Template(Endpoint endpoint, ElementBase parent, Ember.Dtd.Glow.Template template)
      : base(endpoint, parent, template.Number, template.Path)
    {
      this.IsTemplate = true;
      this.Update(template);
      _rootHolder = new RootHolder(this);
      if (template.Element != null)
      {
        _rootHolder.Walk(template.Element);
      }
    }

    /// <summary>
    /// A template has only a description, so the description also serves as its identifier.
    /// </summary>
    public void Update(Ember.Dtd.Glow.Template template)
    {
      if (template.Description != null)
      {
        this.Identifier = template.Description;
        this.Description = template.Description;
        this.PropertyHolder.AddOrUpdate(nameof(this.Identifier), this.Identifier);
        this.PropertyHolder.AddOrUpdate(nameof(this.Description), this.Description);
      }
    }

    public void ApplyToElement(ElementBase element)
    {
      // This throws InvalidOperationException unless ChildrenCount is exactly 1.
      Contract.IsTrue<InvalidOperationException>(this.ChildrenCount == 1, () => new InvalidOperationException(string.Format("{0} must contain at least one element.", nameof(Template))));
      var templateElement = this.Children.First();
      // Nothing happens when the types differ, for example a template parameter applied to a Node.
      if (templateElement.GetType() == element.GetType())
      {
        templateElement.AssignPropertiesTo(element);
        this.ApplyToElementRecursive(templateElement, element);
      }
    }

    /// <summary>
    /// Templates themselves cannot be cloned or copied onto other elements.
    /// </summary>
    public override ElementBase Clone(ElementBase parent)
    {
      throw new InvalidOperationException(string.Format("{0} must not be copied.", nameof(Template)));
    }

    public override void AssignPropertiesTo(ElementBase element)
    {
      throw new InvalidOperationException(string.Format("{0} must not be copied.", nameof(Template)));
    }

    public override TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state)
    {
      return visitor.Visit(this, state);
    }

    /// <summary>
    /// The walk is depth-first. Each template child is cloned under the matching target, added
    /// there, and then used as the parent for its own children, so the copy mirrors the template's
    /// shape.
    /// </summary>
    private void ApplyToElementRecursive(ElementBase templateElement, ElementBase parent)
    {
      foreach (var child in templateElement.Children)
      {
        var clone = child.Clone(parent);
        parent.Add(clone, true);
        this.ApplyToElementRecursive(child, clone);
      }
    }

    private readonly RootHolder _rootHolder;
  }
}
