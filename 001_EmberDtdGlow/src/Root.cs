#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace Ember.Dtd.Glow
{
  /// <summary>
  ///   Provides methods to create roots used in the Ember+ communication.
  /// </summary>
  ///
  /// <seealso cref="T:Ember.Dtd.Glow.ElementRoot"/>
  public static class Root
  {
    /// <summary>
    ///   Creates an <see cref="T:Ember.Dtd.Glow.ElementCollection" /> root.
    /// </summary>
    /// <param name="elements">
    ///   The elements.
    /// </param>
    /// <returns>
    ///   The <see cref="T:Ember.Dtd.Glow.ElementCollection" />.
    /// </returns>
    ///
    /// <exception cref="T:System.ArgumentNullException">
    ///   <paramref name="elements" /> is <see langword="null" />.
    /// </exception>
    public static ElementCollection Create(IEnumerable<Element> elements)
    {
      // Only the sequence itself is checked; null elements inside it are passed on unchanged.
      if (elements == null)
      {
        throw new ArgumentNullException("elements");
      }

      return new ElementCollection(elements);
    }

    /// <summary>
    ///   Creates an <see cref="T:Ember.Dtd.Glow.InvocationResult" /> root.
    /// </summary>
    /// <param name="identifier">
    ///   The identifier.
    /// </param>
    /// <param name="success">
    ///   The success.
    /// </param>
    /// <param name="result">
    ///   The result.
    /// </param>
    /// <returns>
    ///   The <see cref="T:Ember.Dtd.Glow.InvocationResult" />.
    /// </returns>
    ///
    /// <exception cref="T:System.ArgumentNullException">
    ///   <paramref name="result" /> is <see langword="null" />.
    /// </exception>
    public static InvocationResult Create(int identifier, bool? success, IEnumerable<Value> result)
    {
      if (result == null)
      {
        throw new ArgumentNullException("result");
      }

      // ToArray copies the sequence at call time, so later changes to it do not affect the root.
      // An empty sequence gives an empty Result. A null success is stored as given.
      return new InvocationResult
      {
        Identifier = identifier,
        Result = result.ToArray(),
        Success = success,
      };
    }

    /// <summary>
    ///   Creates an <see cref="T:Ember.Dtd.Glow.StreamCollection" /> root.
    /// </summary>
    /// <param name="entries">
    ///   The entries.
    /// </param>
    /// <returns>
    ///   The <see cref="T:Ember.Dtd.Glow.StreamCollection" />.
    /// </returns>
    ///
    /// <exception cref="T:System.ArgumentNullException">
    ///   <paramref name="entries" /> is <see langword="null" />.
    /// </exception>
    public static StreamCollection Create(IEnumerable<StreamEntry> entries)
    {
      // Only the sequence is checked, because the StreamCollection constructor calls ToArray on it
      // and would fail on null.
      if (entries == null)
      {
        throw new ArgumentNullException("entries");
      }

      return new StreamCollection(entries);
    }
  }
}
