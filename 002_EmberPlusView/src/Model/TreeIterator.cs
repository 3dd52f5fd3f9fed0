/*
 * Searches an element tree for elements whose identifier or description contains a substring,
 * using a visitor. Node, Root and Template visits check the element and then recurse into its
 * children. Parameter, Matrix and Function visits check only the element itself, so their children
 * are never searched. Matches are collected in visiting order, with each parent before its
 * children.
 */
namespace EmberPlusView.Model
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using Lanrotor.Common;

  internal sealed class TreeIterator : IElementVisitor<TreeIterator.SearchContext, Unit>
  {
    /// <summary>
    /// Identifier and description are lowercased, but substring is not, so the search ignores case
    /// only when the caller passes lowercase text. A missing identifier or description counts as
    /// empty. An empty substring matches every visited element.
    /// </summary>
    public static ElementBase[] FindByIdentifierOrDescription(string substring, ElementBase root)
    {
      var visitor = new TreeIterator();
      var ctx = new SearchContext(element =>
      {
        var identifier = element.Identifier ?? string.Empty;
        var description = element.Description ?? string.Empty;
        return identifier.ToLower().Contains(substring) || description.ToLower().Contains(substring);
      });
      root.Accept(visitor, ctx);
      return ctx.Result.ToArray();
    }

    private TreeIterator()
    {
    }

    Unit IElementVisitor<SearchContext, Unit>.Visit(Node element, SearchContext state)
    {
      if (state.Predicate(element))
      {
        state.Result.Add(element);
      }

      foreach (var child in element.Children)
      {
        child.Accept(this, state);
      }

      return Unit.Ignore;
    }

    Unit IElementVisitor<SearchContext, Unit>.Visit(Root element, SearchContext state)
    {
      if (state.Predicate(element))
      {
        state.Result.Add(element);
      }

      foreach (var child in element.Children)
      {
        child.Accept(this, state);
      }

      return Unit.Ignore;
    }

    Unit IElementVisitor<SearchContext, Unit>.Visit(Template element, SearchContext state)
    {
      if (state.Predicate(element))
      {
        state.Result.Add(element);
      }

      foreach (var child in element.Children)
      {
        child.Accept(this, state);
      }

      return Unit.Ignore;
    }

    Unit IElementVisitor<SearchContext, Unit>.Visit(Parameter element, SearchContext state)
    {
      if (state.Predicate(element))
      {
        state.Result.Add(element);
      }

      return Unit.Ignore;
    }

    Unit IElementVisitor<SearchContext, Unit>.Visit(Matrix element, SearchContext state)
    {
      if (state.Predicate(element))
      {
        state.Result.Add(element);
      }

      return Unit.Ignore;
    }

    Unit IElementVisitor<SearchContext, Unit>.Visit(Function element, SearchContext state)
    {
      if (state.Predicate(element))
      {
        state.Result.Add(element);
      }

      return Unit.Ignore;
    }

    /// <summary>
    /// SearchContext is a struct and is copied into every Visit call. All the copies share the same
    /// Result list, so matches from every depth end up in one place.
    /// </summary>
    private struct SearchContext
    {
      public SearchContext(Func<ElementBase, bool> predicate)
      {
        this.Predicate = predicate;
        this.Result = new List<ElementBase>();
      }

      public Func<ElementBase, bool> Predicate { get; }
      public List<ElementBase> Result { get; }
    }
  }
}
