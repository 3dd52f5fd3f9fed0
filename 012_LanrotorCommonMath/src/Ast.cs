/*
 * Holds an immutable expression tree in four layers, term, product, exp and atom, each a closed
 * set of nested case classes with structural equality, hashing and ordering. A term adds or
 * subtracts a product to a term, a product multiplies or divides a product by an exp, an exp pairs
 * an exp with an atom, and an atom is a name, a number or a whole term wrapped in one of five
 * cases, so the layers recurse into each other. Every compare, equality and hash call first
 * separates cases by a small case number and only on a match walks the children of both trees in
 * step.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Core;

namespace Lanrotor.Common.Math
{
  /// <summary>
  /// Static holder for the four tree types and for the two helpers that finish the plain term and
  /// product comparisons. The CompilationMapping attribute marks it as an F# module for F#
  /// reflection.
  /// </summary>
  [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
  internal static class Ast
  {
    /// <summary>
    /// Finishes term.CompareTo(term) once that caller has found both sides to be the same case. It
    /// never checks the second argument's case itself, so a pair of different cases would fail with
    /// an InvalidCastException at one of the casts. Children are ordered lexicographically: item1
    /// decides unless it ties, and only then does item2 decide. The third argument is not read, and
    /// the caller passes null.
    /// </summary>
    internal static int CompareTerms(global::Lanrotor.Common.Math.Ast.term @this, global::Lanrotor.Common.Math.Ast.term obj, Unit unused)
    {
      global::Lanrotor.Common.Math.Ast.term left = @this;
      // The case test looks only at the left value. The right one is cast to the same case because
      // the caller's tag check has already made the two tags equal.
      if (left is global::Lanrotor.Common.Math.Ast.term.SubtractExpression)
      {
        global::Lanrotor.Common.Math.Ast.term.SubtractExpression leftSubtractExpression = (global::Lanrotor.Common.Math.Ast.term.SubtractExpression) @this;
        global::Lanrotor.Common.Math.Ast.term.SubtractExpression rightSubtractExpression = (global::Lanrotor.Common.Math.Ast.term.SubtractExpression) obj;
        // Child comparisons go through the structural CompareTo overload with the F# generic
        // comparer. So term.CompareTo(term) and term.CompareTo(object, comparer) given that same
        // comparer walk the children the same way and give the same result.
        IComparer subtractTermComparer = LanguagePrimitives.GenericComparer;
        left = leftSubtractExpression.item1;
        global::Lanrotor.Common.Math.Ast.term rightSubtractTerm = rightSubtractExpression.item1;
        int subtractTermOrder = left.CompareTo(rightSubtractTerm, subtractTermComparer);
        // Any nonzero order on the left children settles the result. For example, Subtract(a, p)
        // against Subtract(b, q) returns the order of a against b and never looks at p or q. The
        // value is passed on as it is, not reduced to -1 or 1.
        if (subtractTermOrder < 0)
          return subtractTermOrder;
        if (subtractTermOrder > 0)
          return subtractTermOrder;
        // Only reached when the item1 children compare as 0. The product children then break the
        // tie, and their result is returned unchanged.
        IComparer subtractProductComparer = LanguagePrimitives.GenericComparer;
        global::Lanrotor.Common.Math.Ast.product leftSubtractProduct = leftSubtractExpression.item2;
        global::Lanrotor.Common.Math.Ast.product rightSubtractProduct = rightSubtractExpression.item2;
        return leftSubtractProduct.CompareTo(rightSubtractProduct, subtractProductComparer);
      }
      else if (left is global::Lanrotor.Common.Math.Ast.term.ProductExpression)
      {
        // A ProductExpression has one child, so its order is simply the order of the two wrapped
        // products, taken with the generic comparer.
        global::Lanrotor.Common.Math.Ast.term.ProductExpression productExpression = (global::Lanrotor.Common.Math.Ast.term.ProductExpression) @this;
        return productExpression.item.CompareTo(((global::Lanrotor.Common.Math.Ast.term.ProductExpression) obj).item, LanguagePrimitives.GenericComparer);
      }
      // Neither Subtract nor Product matched, and with the caller's equal tags only AddExpression
      // is left, so both casts succeed. The steps below mirror the subtract branch exactly: left
      // term first, and the added product only on a tie.
      global::Lanrotor.Common.Math.Ast.term.AddExpression leftAddExpression = (global::Lanrotor.Common.Math.Ast.term.AddExpression) @this;
      global::Lanrotor.Common.Math.Ast.term.AddExpression rightAddExpression = (global::Lanrotor.Common.Math.Ast.term.AddExpression) obj;
      IComparer addTermComparer = LanguagePrimitives.GenericComparer;
      left = leftAddExpression.item1;
      global::Lanrotor.Common.Math.Ast.term rightAddTerm = rightAddExpression.item1;
      int addTermOrder = left.CompareTo(rightAddTerm, addTermComparer);
      if (addTermOrder < 0)
        return addTermOrder;
      if (addTermOrder > 0)
        return addTermOrder;
      IComparer addProductComparer = LanguagePrimitives.GenericComparer;
      global::Lanrotor.Common.Math.Ast.product leftAddProduct = leftAddExpression.item2;
      global::Lanrotor.Common.Math.Ast.product rightAddProduct = rightAddExpression.item2;
      return leftAddProduct.CompareTo(rightAddProduct, addProductComparer);
    }

    /// <summary>
    /// Product-level counterpart of CompareTerms, called by product.CompareTo(product) after both
    /// sides have been found to be the same case. It orders by item1, a product, and then by item2,
    /// an exp, each through the structural overload with the F# generic comparer. The third
    /// argument is not read.
    /// </summary>
    internal static int CompareProducts(global::Lanrotor.Common.Math.Ast.product @this, global::Lanrotor.Common.Math.Ast.product obj, Unit unused)
    {
      global::Lanrotor.Common.Math.Ast.product left = @this;
      // Divide is tested first, Exp next, and Multiply is what remains. The final casts therefore
      // rely on the caller having matched tag 0 against tag 0.
      if (left is global::Lanrotor.Common.Math.Ast.product.DivideExpression)
      {
        global::Lanrotor.Common.Math.Ast.product.DivideExpression leftDivideExpression = (global::Lanrotor.Common.Math.Ast.product.DivideExpression) @this;
        global::Lanrotor.Common.Math.Ast.product.DivideExpression rightDivideExpression = (global::Lanrotor.Common.Math.Ast.product.DivideExpression) obj;
        IComparer divideProductComparer = LanguagePrimitives.GenericComparer;
        left = leftDivideExpression.item1;
        global::Lanrotor.Common.Math.Ast.product rightDivideProduct = rightDivideExpression.item1;
        // Example: Divide(x, e1) against Divide(x, e2) ties here with 0, so the code falls through
        // and returns the order of e1 against e2.
        int divideProductOrder = left.CompareTo(rightDivideProduct, divideProductComparer);
        if (divideProductOrder < 0)
          return divideProductOrder;
        if (divideProductOrder > 0)
          return divideProductOrder;
        IComparer divideExpComparer = LanguagePrimitives.GenericComparer;
        global::Lanrotor.Common.Math.Ast.exp leftDivideExp = leftDivideExpression.item2;
        global::Lanrotor.Common.Math.Ast.exp rightDivideExp = rightDivideExpression.item2;
        return leftDivideExp.CompareTo(rightDivideExp, divideExpComparer);
      }
      else if (left is global::Lanrotor.Common.Math.Ast.product.ExpExpression)
      {
        // ExpExpression wraps one exp, whose order is returned directly.
        global::Lanrotor.Common.Math.Ast.product.ExpExpression expExpression = (global::Lanrotor.Common.Math.Ast.product.ExpExpression) @this;
        return expExpression.item.CompareTo(((global::Lanrotor.Common.Math.Ast.product.ExpExpression) obj).item, LanguagePrimitives.GenericComparer);
      }
      // The remaining case is MultiplyExpression. Both sides are cast to it, which holds only
      // because the caller found both tags to be 0.
      global::Lanrotor.Common.Math.Ast.product.MultiplyExpression leftMultiplyExpression = (global::Lanrotor.Common.Math.Ast.product.MultiplyExpression) @this;
      global::Lanrotor.Common.Math.Ast.product.MultiplyExpression rightMultiplyExpression = (global::Lanrotor.Common.Math.Ast.product.MultiplyExpression) obj;
      IComparer multiplyProductComparer = LanguagePrimitives.GenericComparer;
      left = leftMultiplyExpression.item1;
      global::Lanrotor.Common.Math.Ast.product rightMultiplyProduct = rightMultiplyExpression.item1;
      int multiplyProductOrder = left.CompareTo(rightMultiplyProduct, multiplyProductComparer);
      if (multiplyProductOrder < 0)
        return multiplyProductOrder;
      if (multiplyProductOrder > 0)
        return multiplyProductOrder;
      IComparer multiplyExpComparer = LanguagePrimitives.GenericComparer;
      global::Lanrotor.Common.Math.Ast.exp leftMultiplyExp = leftMultiplyExpression.item2;
      global::Lanrotor.Common.Math.Ast.exp rightMultiplyExp = rightMultiplyExpression.item2;
      return leftMultiplyExp.CompareTo(rightMultiplyExp, multiplyExpComparer);
    }

    /// <summary>
    /// Top layer of the tree: a closed union of AddExpression, SubtractExpression and
    /// ProductExpression. The case number used for ordering, equality and hashing is worked out
    /// from the runtime class and is not stored in a field. Nodes never change after construction,
    /// since every case keeps its children in readonly fields.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType | global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
    internal abstract class term : IEquatable<global::Lanrotor.Common.Math.Ast.term>, IStructuralEquatable, IComparable<global::Lanrotor.Common.Math.Ast.term>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// The internal constructor keeps subclassing inside this assembly. The nested case classes
      /// are the derived types shown, and the static New factories below build them.
      /// </summary>
      [DebuggerNonUserCode]
      internal term()
      {
      }

      /// <summary>
      /// Builds case 0, as the attribute numbers it. item1 is the term on the left and item2 the
      /// product added to it, so a chain nests to the left, for example
      /// Add(Add(ProductExpression(a), b), c) with a, b and c as products. No argument is checked
      /// for null.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
      internal static global::Lanrotor.Common.Math.Ast.term NewAddExpression(global::Lanrotor.Common.Math.Ast.term item1, global::Lanrotor.Common.Math.Ast.product item2)
      {
        return new global::Lanrotor.Common.Math.Ast.term.AddExpression(item1, item2);
      }

      /// <summary>
      /// A type test on the runtime class. DebuggerBrowsable Never keeps it out of debugger member
      /// lists.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsAddExpression
      {
        [DebuggerNonUserCode] get
        {
          return this is global::Lanrotor.Common.Math.Ast.term.AddExpression;
        }
      }

      /// <summary>
      /// Case 1 has the same shape as AddExpression, a term on the left and a product on the right,
      /// so only the class tells the two apart.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
      internal static global::Lanrotor.Common.Math.Ast.term NewSubtractExpression(global::Lanrotor.Common.Math.Ast.term item1, global::Lanrotor.Common.Math.Ast.product item2)
      {
        return new global::Lanrotor.Common.Math.Ast.term.SubtractExpression(item1, item2);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsSubtractExpression
      {
        [DebuggerNonUserCode] get
        {
          return this is global::Lanrotor.Common.Math.Ast.term.SubtractExpression;
        }
      }

      /// <summary>
      /// Case 2 is the only term case without a term child, so every chain of terms ends here and
      /// passes into the product layer.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
      internal static global::Lanrotor.Common.Math.Ast.term NewProductExpression(global::Lanrotor.Common.Math.Ast.product item)
      {
        return new global::Lanrotor.Common.Math.Ast.term.ProductExpression(item);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsProductExpression
      {
        [DebuggerNonUserCode] get
        {
          return this is global::Lanrotor.Common.Math.Ast.term.ProductExpression;
        }
      }

      /// <summary>
      /// Case number derived by type tests: 2 for ProductExpression, 1 for SubtractExpression and 0
      /// for anything else, which with the cases shown means AddExpression. CompareTo, Equals and
      /// GetHashCode repeat this same test inline instead of reading Tag, so the numbering lives in
      /// several places and they must stay in agreement.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal int Tag
      {
        [DebuggerNonUserCode] get
        {
          return !(this is global::Lanrotor.Common.Math.Ast.term.ProductExpression) ? (!(this is global::Lanrotor.Common.Math.Ast.term.SubtractExpression) ? 0 : 1) : 2;
        }
      }

      /// <summary>
      /// The DebuggerDisplay attribute on each class in this hierarchy calls this. It formats the
      /// node with the F# printf %A structured format, so the debugger shows the whole subtree as
      /// text.
      /// </summary>
      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Lanrotor.Common.Math.Ast.term, string>>(new PrintfFormat<FSharpFunc<global::Lanrotor.Common.Math.Ast.term, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }

      /// <summary>
      /// Same %A structured printing with the + flag. It recurses through every child, so the cost
      /// grows with the size of the subtree.
      /// </summary>
      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Lanrotor.Common.Math.Ast.term, string>>(new PrintfFormat<FSharpFunc<global::Lanrotor.Common.Math.Ast.term, string>, Unit, string, string, global::Lanrotor.Common.Math.Ast.term>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Plain ordering: first by case number, so every Add sorts before every Subtract and every
      /// Subtract before every Product, and only then by children through CompareTerms. Nulls sort
      /// before any value.
      /// </summary>
      public int CompareTo(global::Lanrotor.Common.Math.Ast.term obj)
      {
        // Null handling: null against null gives 0, null against a value gives -1, and a value
        // against null gives 1.
        if (this == null)
          return obj == null ? 0 : -1;
        if (obj == null)
          return 1;
        // Both sides get the same 0, 1, 2 numbering as the Tag property.
        int id = !(this is global::Lanrotor.Common.Math.Ast.term.ProductExpression) ? (!(this is global::Lanrotor.Common.Math.Ast.term.SubtractExpression) ? 0 : 1) : 2;
        int other = !(obj is global::Lanrotor.Common.Math.Ast.term.ProductExpression) ? (!(obj is global::Lanrotor.Common.Math.Ast.term.SubtractExpression) ? 0 : 1) : 2;
        // Different cases return the raw difference, not just -1 or 1. Add against Product gives 0
        // - 2 = -2, and Product against Subtract gives 2 - 1 = 1. Callers should rely only on the
        // sign, as the IComparable contract allows.
        return id == other ? global::Lanrotor.Common.Math.Ast.CompareTerms(this, obj, null) : id - other;
      }

      /// <summary>
      /// Non-generic IComparable entry point. The cast throws InvalidCastException for an object
      /// that is not a term, while null passes through and sorts first.
      /// </summary>
      public int CompareTo(object obj)
      {
        return this.CompareTo((global::Lanrotor.Common.Math.Ast.term) obj);
      }

      /// <summary>
      /// Structural ordering with a caller-supplied comparer, used by F# structural comparison and
      /// by the child calls of every other ordering method here. The comparer is passed unchanged
      /// down through product, exp and atom. At the bottom, its only direct use is for Float pairs
      /// that neither &lt; nor &gt; nor == can settle.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        // The cast comes before the null checks, so null is accepted, but an object of another
        // type throws InvalidCastException here.
        global::Lanrotor.Common.Math.Ast.term right = (global::Lanrotor.Common.Math.Ast.term) obj;
        if (this == null)
          return right == null ? 0 : -1;
        if (obj == null)
          return 1;
        int id = !(this is global::Lanrotor.Common.Math.Ast.term.ProductExpression) ? (!(this is global::Lanrotor.Common.Math.Ast.term.SubtractExpression) ? 0 : 1) : 2;
        int other = !(right is global::Lanrotor.Common.Math.Ast.term.ProductExpression) ? (!(right is global::Lanrotor.Common.Math.Ast.term.SubtractExpression) ? 0 : 1) : 2;
        // Same case on both sides: compare item1 first and return on any nonzero result; otherwise
        // item2 decides. The switch on case is written inline here instead of calling
        // CompareTerms, so that the caller's comparer reaches the children.
        if (id == other)
        {
          global::Lanrotor.Common.Math.Ast.term left = this;
          if (left is global::Lanrotor.Common.Math.Ast.term.AddExpression)
          {
            global::Lanrotor.Common.Math.Ast.term.AddExpression leftAddExpression = (global::Lanrotor.Common.Math.Ast.term.AddExpression) this;
            global::Lanrotor.Common.Math.Ast.term.AddExpression rightAddExpression = (global::Lanrotor.Common.Math.Ast.term.AddExpression) right;
            global::Lanrotor.Common.Math.Ast.term leftTerm = leftAddExpression.item1;
            global::Lanrotor.Common.Math.Ast.term rightTerm = rightAddExpression.item1;
            // This recursive call on the left subterm adds one call frame per level, so the
            // recursion depth follows how far the chain nests to the left.
            int termOrder = leftTerm.CompareTo(rightTerm, comp);
            if (termOrder < 0)
              return termOrder;
            if (termOrder > 0)
              return termOrder;
            global::Lanrotor.Common.Math.Ast.product leftProduct = leftAddExpression.item2;
            global::Lanrotor.Common.Math.Ast.product rightProduct = rightAddExpression.item2;
            return leftProduct.CompareTo(rightProduct, comp);
          }
          else if (left is global::Lanrotor.Common.Math.Ast.term.SubtractExpression)
          {
            global::Lanrotor.Common.Math.Ast.term.SubtractExpression leftSubtractExpression = (global::Lanrotor.Common.Math.Ast.term.SubtractExpression) this;
            global::Lanrotor.Common.Math.Ast.term.SubtractExpression rightSubtractExpression = (global::Lanrotor.Common.Math.Ast.term.SubtractExpression) right;
            global::Lanrotor.Common.Math.Ast.term leftTerm = leftSubtractExpression.item1;
            global::Lanrotor.Common.Math.Ast.term rightTerm = rightSubtractExpression.item1;
            int termOrder = leftTerm.CompareTo(rightTerm, comp);
            if (termOrder < 0)
              return termOrder;
            if (termOrder > 0)
              return termOrder;
            global::Lanrotor.Common.Math.Ast.product leftProduct = leftSubtractExpression.item2;
            global::Lanrotor.Common.Math.Ast.product rightProduct = rightSubtractExpression.item2;
            return leftProduct.CompareTo(rightProduct, comp);
          }
          else
          {
            // With equal tags, being neither Add nor Subtract means both sides are
            // ProductExpression, so both casts hold.
            global::Lanrotor.Common.Math.Ast.term.ProductExpression leftProductExpression = (global::Lanrotor.Common.Math.Ast.term.ProductExpression) this;
            global::Lanrotor.Common.Math.Ast.term.ProductExpression rightProductExpression = (global::Lanrotor.Common.Math.Ast.term.ProductExpression) right;
            global::Lanrotor.Common.Math.Ast.product leftProduct = leftProductExpression.item;
            global::Lanrotor.Common.Math.Ast.product rightProduct = rightProductExpression.item;
            return leftProduct.CompareTo(rightProduct, comp);
          }
        }
        else
          return id - other;
      }

      /// <summary>
      /// Structural hash: it folds the children's hashes together with the case number, using the
      /// same children that Equals inspects, so trees that compare equal get the same hash. A null
      /// receiver hashes to 0. The comparer goes to every child and is used directly only at atom
      /// level for Float values.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
          return 0;
        // Starting value only. Every branch below overwrites it with its own case number before
        // folding in any child.
        int hash = 0;
        global::Lanrotor.Common.Math.Ast.term node = this;
        if (node is global::Lanrotor.Common.Math.Ast.term.AddExpression)
        {
          global::Lanrotor.Common.Math.Ast.term.AddExpression addExpression = (global::Lanrotor.Common.Math.Ast.term.AddExpression) this;
          hash = 0;
          // This is the hash fold for a two-child node. hash is seeded with the case number, then
          // updated twice as hash = -1640531527 + (child + (hash << 6) + (hash >> 2)). item2 is
          // folded before item1, so swapping these lines changes every hash value. The seed 0 here
          // and 1 for SubtractExpression keep Add(a, b) and Subtract(a, b) apart; after the first
          // step they differ by (1 << 6) + (1 >> 2) = 64.
          hash = -1640531527 + (addExpression.item2.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (addExpression.item1.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        else if (node is global::Lanrotor.Common.Math.Ast.term.SubtractExpression)
        {
          global::Lanrotor.Common.Math.Ast.term.SubtractExpression subtractExpression = (global::Lanrotor.Common.Math.Ast.term.SubtractExpression) this;
          hash = 1;
          hash = -1640531527 + (subtractExpression.item2.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (subtractExpression.item1.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        else
        {
          global::Lanrotor.Common.Math.Ast.term.ProductExpression productExpression = (global::Lanrotor.Common.Math.Ast.term.ProductExpression) this;
          hash = 2;
          // With hash = 2 the shift terms add (2 << 6) + (2 >> 2) = 128 + 0 = 128, so a
          // ProductExpression hashes to -1640531527 + hash(item) + 128.
          hash = -1640531527 + (productExpression.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
      }

      /// <summary>
      /// The default hash walks the whole tree with the F# generic equality comparer. Nothing is
      /// cached, so every call costs time proportional to the number of nodes, which matters when
      /// terms are used as dictionary keys.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Structural equality with a supplied comparer. A null or non-term argument gives false,
      /// different case numbers give false, and otherwise the children are checked left and then
      /// right, stopping at the first mismatch. The comparer reaches atom, where Identifier and
      /// Float pairs ignore it.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this == null)
          return obj == null;
        global::Lanrotor.Common.Math.Ast.term right = obj as global::Lanrotor.Common.Math.Ast.term;
        if (right == null)
          return false;
        // The case numbers must match before any cast. This guard is what makes the casts in the
        // branches below safe from InvalidCastException.
        int id = !(this is global::Lanrotor.Common.Math.Ast.term.ProductExpression) ? (!(this is global::Lanrotor.Common.Math.Ast.term.SubtractExpression) ? 0 : 1) : 2;
        if (id != (!(right is global::Lanrotor.Common.Math.Ast.term.ProductExpression) ? (!(right is global::Lanrotor.Common.Math.Ast.term.SubtractExpression) ? 0 : 1) : 2))
          return false;
        global::Lanrotor.Common.Math.Ast.term left = this;
        if (left is global::Lanrotor.Common.Math.Ast.term.AddExpression)
        {
          global::Lanrotor.Common.Math.Ast.term.AddExpression leftAddExpression = (global::Lanrotor.Common.Math.Ast.term.AddExpression) this;
          global::Lanrotor.Common.Math.Ast.term.AddExpression rightAddExpression = (global::Lanrotor.Common.Math.Ast.term.AddExpression) right;
          global::Lanrotor.Common.Math.Ast.term leftTerm = leftAddExpression.item1;
          global::Lanrotor.Common.Math.Ast.term rightTerm = rightAddExpression.item1;
          // Short-circuit: a mismatch in item1 returns false without visiting item2 at all.
          if (!leftTerm.Equals(rightTerm, comp))
            return false;
          global::Lanrotor.Common.Math.Ast.product leftProduct = leftAddExpression.item2;
          global::Lanrotor.Common.Math.Ast.product rightProduct = rightAddExpression.item2;
          return leftProduct.Equals(rightProduct, comp);
        }
        else if (left is global::Lanrotor.Common.Math.Ast.term.SubtractExpression)
        {
          global::Lanrotor.Common.Math.Ast.term.SubtractExpression leftSubtractExpression = (global::Lanrotor.Common.Math.Ast.term.SubtractExpression) this;
          global::Lanrotor.Common.Math.Ast.term.SubtractExpression rightSubtractExpression = (global::Lanrotor.Common.Math.Ast.term.SubtractExpression) right;
          global::Lanrotor.Common.Math.Ast.term leftTerm = leftSubtractExpression.item1;
          global::Lanrotor.Common.Math.Ast.term rightTerm = rightSubtractExpression.item1;
          if (!leftTerm.Equals(rightTerm, comp))
            return false;
          global::Lanrotor.Common.Math.Ast.product leftProduct = leftSubtractExpression.item2;
          global::Lanrotor.Common.Math.Ast.product rightProduct = rightSubtractExpression.item2;
          return leftProduct.Equals(rightProduct, comp);
        }
        else
        {
          global::Lanrotor.Common.Math.Ast.term.ProductExpression leftProductExpression = (global::Lanrotor.Common.Math.Ast.term.ProductExpression) this;
          global::Lanrotor.Common.Math.Ast.term.ProductExpression rightProductExpression = (global::Lanrotor.Common.Math.Ast.term.ProductExpression) right;
          global::Lanrotor.Common.Math.Ast.product leftProduct = leftProductExpression.item;
          global::Lanrotor.Common.Math.Ast.product rightProduct = rightProductExpression.item;
          return leftProduct.Equals(rightProduct, comp);
        }
      }

      /// <summary>
      /// IEquatable equality without a comparer. It applies the same case and child checks as the
      /// comparer overload, but each child uses its own typed Equals. Unlike the comparer overload,
      /// this path reaches atom.Equals(atom), where two NaN Float values count as equal.
      /// </summary>
      public bool Equals(global::Lanrotor.Common.Math.Ast.term obj)
      {
        if (this == null)
          return obj == null;
        if (obj == null)
          return false;
        int id = !(this is global::Lanrotor.Common.Math.Ast.term.ProductExpression) ? (!(this is global::Lanrotor.Common.Math.Ast.term.SubtractExpression) ? 0 : 1) : 2;
        if (id != (!(obj is global::Lanrotor.Common.Math.Ast.term.ProductExpression) ? (!(obj is global::Lanrotor.Common.Math.Ast.term.SubtractExpression) ? 0 : 1) : 2))
          return false;
        global::Lanrotor.Common.Math.Ast.term left = this;
        if (left is global::Lanrotor.Common.Math.Ast.term.AddExpression)
        {
          global::Lanrotor.Common.Math.Ast.term.AddExpression leftAddExpression = (global::Lanrotor.Common.Math.Ast.term.AddExpression) this;
          global::Lanrotor.Common.Math.Ast.term.AddExpression rightAddExpression = (global::Lanrotor.Common.Math.Ast.term.AddExpression) obj;
          // item1.Equals here binds to term.Equals(term) and item2.Equals to
          // product.Equals(product), so the whole walk stays on the typed overloads all the way
          // down to atom.
          if (!leftAddExpression.item1.Equals(rightAddExpression.item1))
            return false;
          return leftAddExpression.item2.Equals(rightAddExpression.item2);
        }
        else if (left is global::Lanrotor.Common.Math.Ast.term.SubtractExpression)
        {
          global::Lanrotor.Common.Math.Ast.term.SubtractExpression leftSubtractExpression = (global::Lanrotor.Common.Math.Ast.term.SubtractExpression) this;
          global::Lanrotor.Common.Math.Ast.term.SubtractExpression rightSubtractExpression = (global::Lanrotor.Common.Math.Ast.term.SubtractExpression) obj;
          if (!leftSubtractExpression.item1.Equals(rightSubtractExpression.item1))
            return false;
          return leftSubtractExpression.item2.Equals(rightSubtractExpression.item2);
        }
        else
        {
          global::Lanrotor.Common.Math.Ast.term.ProductExpression leftProductExpression = (global::Lanrotor.Common.Math.Ast.term.ProductExpression) this;
          global::Lanrotor.Common.Math.Ast.term.ProductExpression rightProductExpression = (global::Lanrotor.Common.Math.Ast.term.ProductExpression) obj;
          return leftProductExpression.item.Equals(rightProductExpression.item);
        }
      }

      /// <summary>
      /// Object override: anything that is not a term, including null, gives false. Otherwise it
      /// goes through Equals(term) and so takes the typed path, with its NaN rule for Float.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        global::Lanrotor.Common.Math.Ast.term other = obj as global::Lanrotor.Common.Math.Ast.term;
        if (other != null)
          return this.Equals(other);
        else
          return false;
      }

      /// <summary>
      /// Case 0 of term: a term followed by an added product. Both fields are readonly, so a node
      /// never changes once built.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.term.AddExpressionProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal class AddExpression : global::Lanrotor.Common.Math.Ast.term
      {
        /// <summary>
        /// The left operand is itself a term, which lets additions and subtractions chain to the
        /// left without limit.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.term item1;
        /// <summary>
        /// The right operand belongs to the product layer, one level down.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.product item2;

        /// <summary>
        /// Stores both children as given. Null is not rejected, and a null child makes a later
        /// compare, hash or typed equality through this node throw NullReferenceException when it
        /// calls a method on that child.
        /// </summary>
        [DebuggerNonUserCode]
        internal AddExpression(global::Lanrotor.Common.Math.Ast.term item1, global::Lanrotor.Common.Math.Ast.product item2)
        {
          this.item1 = item1;
          this.item2 = item2;
        }

        /// <summary>
        /// Read-only access to item1. The attribute records it as field 0 of case 0 for F#
        /// reflection.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
        [DebuggerNonUserCode]
        internal global::Lanrotor.Common.Math.Ast.term Item1
        {
          [DebuggerNonUserCode] get
          {
            return this.item1;
          }
        }

        /// <summary>
        /// Read-only access to item2, recorded as field 1 of case 0.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 1)]
        [DebuggerNonUserCode]
        internal global::Lanrotor.Common.Math.Ast.product Item2
        {
          [DebuggerNonUserCode] get
          {
            return this.item2;
          }
        }
      }

      /// <summary>
      /// Case 1 of term: a term from which a product is subtracted. It has the same two-field shape
      /// as AddExpression, so only the class, and with it the case number, tells them apart.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.term.SubtractExpressionProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal class SubtractExpression : global::Lanrotor.Common.Math.Ast.term
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.term item1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.product item2;

        [DebuggerNonUserCode]
        internal SubtractExpression(global::Lanrotor.Common.Math.Ast.term item1, global::Lanrotor.Common.Math.Ast.product item2)
        {
          this.item1 = item1;
          this.item2 = item2;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        internal global::Lanrotor.Common.Math.Ast.term Item1
        {
          [DebuggerNonUserCode] get
          {
            return this.item1;
          }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 1)]
        [DebuggerNonUserCode]
        internal global::Lanrotor.Common.Math.Ast.product Item2
        {
          [DebuggerNonUserCode] get
          {
            return this.item2;
          }
        }
      }

      /// <summary>
      /// Case 2 of term, wrapping a single product. Its field is named item, not item1.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.term.ProductExpressionProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal class ProductExpression : global::Lanrotor.Common.Math.Ast.term
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.product item;

        [DebuggerNonUserCode]
        internal ProductExpression(global::Lanrotor.Common.Math.Ast.product item)
        {
          this.item = item;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
        [DebuggerNonUserCode]
        internal global::Lanrotor.Common.Math.Ast.product Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }
      }

      /// <summary>
      /// Debugger view for AddExpression, named by the DebuggerTypeProxy attribute on that class.
      /// It exposes Item1 and Item2, so the fields hidden by DebuggerBrowsable Never still appear
      /// when a node is inspected.
      /// </summary>
      [SpecialName]
      internal class AddExpressionProxy
      {
        /// <summary>
        /// The node being displayed, set once by the constructor that the debugger calls.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.term.AddExpression _obj;

        [DebuggerNonUserCode]
        public AddExpressionProxy(global::Lanrotor.Common.Math.Ast.term.AddExpression obj)
        {
          this._obj = obj;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
        [DebuggerNonUserCode]
        public global::Lanrotor.Common.Math.Ast.term Item1
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item1;
          }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 1)]
        [DebuggerNonUserCode]
        public global::Lanrotor.Common.Math.Ast.product Item2
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item2;
          }
        }
      }

      /// <summary>
      /// Same kind of debugger view for SubtractExpression, showing its two children.
      /// </summary>
      [SpecialName]
      internal class SubtractExpressionProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.term.SubtractExpression _obj;

        [DebuggerNonUserCode]
        public SubtractExpressionProxy(global::Lanrotor.Common.Math.Ast.term.SubtractExpression obj)
        {
          this._obj = obj;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        public global::Lanrotor.Common.Math.Ast.term Item1
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item1;
          }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 1)]
        [DebuggerNonUserCode]
        public global::Lanrotor.Common.Math.Ast.product Item2
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item2;
          }
        }
      }

      /// <summary>
      /// Debugger view for ProductExpression, showing its single Item.
      /// </summary>
      [SpecialName]
      internal class ProductExpressionProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.term.ProductExpression _obj;

        [DebuggerNonUserCode]
        public ProductExpressionProxy(global::Lanrotor.Common.Math.Ast.term.ProductExpression obj)
        {
          this._obj = obj;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
        [DebuggerNonUserCode]
        public global::Lanrotor.Common.Math.Ast.product Item
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }
    }

    /// <summary>
    /// Middle layer: a product multiplies or divides a product by an exp, or wraps a single exp.
    /// Like term, it takes its case number from type tests, Multiply 0, Divide 1 and Exp 2, and
    /// every comparison, equality and hash member repeats that test.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType | global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    internal abstract class product : IEquatable<global::Lanrotor.Common.Math.Ast.product>, IStructuralEquatable, IComparable<global::Lanrotor.Common.Math.Ast.product>, IComparable, IStructuralComparable
    {
      [DebuggerNonUserCode]
      internal product()
      {
      }

      /// <summary>
      /// Case 0: item1 is the product on the left and item2 the exp multiplied in. A left-nested
      /// chain looks like Multiply(Multiply(ExpExpression(a), b), c) with a, b and c as exps.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
      internal static global::Lanrotor.Common.Math.Ast.product NewMultiplyExpression(global::Lanrotor.Common.Math.Ast.product item1, global::Lanrotor.Common.Math.Ast.exp item2)
      {
        return new global::Lanrotor.Common.Math.Ast.product.MultiplyExpression(item1, item2);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsMultiplyExpression
      {
        [DebuggerNonUserCode] get
        {
          return this is global::Lanrotor.Common.Math.Ast.product.MultiplyExpression;
        }
      }

      /// <summary>
      /// Case 1: same shape as Multiply, with item2 as the exp divided out.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
      internal static global::Lanrotor.Common.Math.Ast.product NewDivideExpression(global::Lanrotor.Common.Math.Ast.product item1, global::Lanrotor.Common.Math.Ast.exp item2)
      {
        return new global::Lanrotor.Common.Math.Ast.product.DivideExpression(item1, item2);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsDivideExpression
      {
        [DebuggerNonUserCode] get
        {
          return this is global::Lanrotor.Common.Math.Ast.product.DivideExpression;
        }
      }

      /// <summary>
      /// Case 2, where the product layer passes into the exp layer.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
      internal static global::Lanrotor.Common.Math.Ast.product NewExpExpression(global::Lanrotor.Common.Math.Ast.exp item)
      {
        return new global::Lanrotor.Common.Math.Ast.product.ExpExpression(item);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool IsExpExpression
      {
        [DebuggerNonUserCode] get
        {
          return this is global::Lanrotor.Common.Math.Ast.product.ExpExpression;
        }
      }

      /// <summary>
      /// 2 for ExpExpression, 1 for DivideExpression and 0 otherwise, which with the cases shown
      /// means MultiplyExpression.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal int Tag
      {
        [DebuggerNonUserCode] get
        {
          return !(this is global::Lanrotor.Common.Math.Ast.product.ExpExpression) ? (!(this is global::Lanrotor.Common.Math.Ast.product.DivideExpression) ? 0 : 1) : 2;
        }
      }

      [SpecialName]
      [DebuggerNonUserCode]
      internal object __DebugDisplay()
      {
        // Same %A structured formatting as term, applied to a product subtree for the debugger
        // display.
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Lanrotor.Common.Math.Ast.product, string>>(new PrintfFormat<FSharpFunc<global::Lanrotor.Common.Math.Ast.product, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Lanrotor.Common.Math.Ast.product, string>>(new PrintfFormat<FSharpFunc<global::Lanrotor.Common.Math.Ast.product, string>, Unit, string, string, global::Lanrotor.Common.Math.Ast.product>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Plain ordering: cases by number, so Multiply sorts before Divide and Divide before Exp,
      /// and then same-case pairs go through CompareProducts. Null sorts first.
      /// </summary>
      public int CompareTo(global::Lanrotor.Common.Math.Ast.product obj)
      {
        if (this == null)
          return obj == null ? 0 : -1;
        if (obj == null)
          return 1;
        int id = !(this is global::Lanrotor.Common.Math.Ast.product.ExpExpression) ? (!(this is global::Lanrotor.Common.Math.Ast.product.DivideExpression) ? 0 : 1) : 2;
        int other = !(obj is global::Lanrotor.Common.Math.Ast.product.ExpExpression) ? (!(obj is global::Lanrotor.Common.Math.Ast.product.DivideExpression) ? 0 : 1) : 2;
        // Example: Divide against Multiply gives 1 - 0 = 1, and Exp against Multiply gives 2 - 0 =
        // 2; only when the numbers are equal is CompareProducts called.
        return id == other ? global::Lanrotor.Common.Math.Ast.CompareProducts(this, obj, null) : id - other;
      }

      public int CompareTo(object obj)
      {
        return this.CompareTo((global::Lanrotor.Common.Math.Ast.product) obj);
      }

      /// <summary>
      /// Comparer-carrying ordering, used for product children by term and by CompareProducts. It
      /// follows the same rules as CompareTo(product), with the comparer threaded through to exp
      /// and atom. A non-product object throws InvalidCastException at the cast.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        global::Lanrotor.Common.Math.Ast.product right = (global::Lanrotor.Common.Math.Ast.product) obj;
        if (this == null)
          return right == null ? 0 : -1;
        if (obj == null)
          return 1;
        int id = !(this is global::Lanrotor.Common.Math.Ast.product.ExpExpression) ? (!(this is global::Lanrotor.Common.Math.Ast.product.DivideExpression) ? 0 : 1) : 2;
        int other = !(right is global::Lanrotor.Common.Math.Ast.product.ExpExpression) ? (!(right is global::Lanrotor.Common.Math.Ast.product.DivideExpression) ? 0 : 1) : 2;
        if (id == other)
        {
          global::Lanrotor.Common.Math.Ast.product left = this;
          // Multiply pair: the left product decides unless it ties at 0, and then the exp on the
          // right decides.
          if (left is global::Lanrotor.Common.Math.Ast.product.MultiplyExpression)
          {
            global::Lanrotor.Common.Math.Ast.product.MultiplyExpression leftMultiplyExpression = (global::Lanrotor.Common.Math.Ast.product.MultiplyExpression) this;
            global::Lanrotor.Common.Math.Ast.product.MultiplyExpression rightMultiplyExpression = (global::Lanrotor.Common.Math.Ast.product.MultiplyExpression) right;
            global::Lanrotor.Common.Math.Ast.product leftProduct = leftMultiplyExpression.item1;
            global::Lanrotor.Common.Math.Ast.product rightProduct = rightMultiplyExpression.item1;
            int productOrder = leftProduct.CompareTo(rightProduct, comp);
            if (productOrder < 0)
              return productOrder;
            if (productOrder > 0)
              return productOrder;
            global::Lanrotor.Common.Math.Ast.exp leftExp = leftMultiplyExpression.item2;
            global::Lanrotor.Common.Math.Ast.exp rightExp = rightMultiplyExpression.item2;
            return leftExp.CompareTo(rightExp, comp);
          }
          else if (left is global::Lanrotor.Common.Math.Ast.product.DivideExpression)
          {
            global::Lanrotor.Common.Math.Ast.product.DivideExpression leftDivideExpression = (global::Lanrotor.Common.Math.Ast.product.DivideExpression) this;
            global::Lanrotor.Common.Math.Ast.product.DivideExpression rightDivideExpression = (global::Lanrotor.Common.Math.Ast.product.DivideExpression) right;
            global::Lanrotor.Common.Math.Ast.product leftProduct = leftDivideExpression.item1;
            global::Lanrotor.Common.Math.Ast.product rightProduct = rightDivideExpression.item1;
            int productOrder = leftProduct.CompareTo(rightProduct, comp);
            if (productOrder < 0)
              return productOrder;
            if (productOrder > 0)
              return productOrder;
            global::Lanrotor.Common.Math.Ast.exp leftExp = leftDivideExpression.item2;
            global::Lanrotor.Common.Math.Ast.exp rightExp = rightDivideExpression.item2;
            return leftExp.CompareTo(rightExp, comp);
          }
          else
          {
            // Only ExpExpression remains once the tags match and neither Multiply nor Divide
            // applies.
            global::Lanrotor.Common.Math.Ast.product.ExpExpression leftExpExpression = (global::Lanrotor.Common.Math.Ast.product.ExpExpression) this;
            global::Lanrotor.Common.Math.Ast.product.ExpExpression rightExpExpression = (global::Lanrotor.Common.Math.Ast.product.ExpExpression) right;
            global::Lanrotor.Common.Math.Ast.exp leftExp = leftExpExpression.item;
            global::Lanrotor.Common.Math.Ast.exp rightExp = rightExpExpression.item;
            return leftExp.CompareTo(rightExp, comp);
          }
        }
        else
          return id - other;
      }

      /// <summary>
      /// Same fold as term's hash: Multiply seeds 0, Divide 1 and Exp 2, and each two-child case
      /// folds item2 before item1. A null receiver gives 0.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
          return 0;
        int hash = 0;
        global::Lanrotor.Common.Math.Ast.product node = this;
        if (node is global::Lanrotor.Common.Math.Ast.product.MultiplyExpression)
        {
          global::Lanrotor.Common.Math.Ast.product.MultiplyExpression multiplyExpression = (global::Lanrotor.Common.Math.Ast.product.MultiplyExpression) this;
          hash = 0;
          hash = -1640531527 + (multiplyExpression.item2.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (multiplyExpression.item1.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        else if (node is global::Lanrotor.Common.Math.Ast.product.DivideExpression)
        {
          global::Lanrotor.Common.Math.Ast.product.DivideExpression divideExpression = (global::Lanrotor.Common.Math.Ast.product.DivideExpression) this;
          // Seed 1 for Divide: the first fold adds (1 << 6) + (1 >> 2) = 64. So Multiply(p, e) and
          // Divide(p, e) start 64 apart after the first step, and the second fold carries that
          // difference into the result.
          hash = 1;
          hash = -1640531527 + (divideExpression.item2.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (divideExpression.item1.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        else
        {
          global::Lanrotor.Common.Math.Ast.product.ExpExpression expExpression = (global::Lanrotor.Common.Math.Ast.product.ExpExpression) this;
          // ExpExpression uses the one-child form with seed 2, the same 128 offset as term's
          // ProductExpression.
          hash = 2;
          hash = -1640531527 + (expExpression.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
      }

      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Structural equality with a comparer: a null or non-product argument gives false, differing
      /// case numbers give false, and then item1 and item2 are compared in order, each given the
      /// comparer.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this == null)
          return obj == null;
        global::Lanrotor.Common.Math.Ast.product right = obj as global::Lanrotor.Common.Math.Ast.product;
        if (right == null)
          return false;
        int id = !(this is global::Lanrotor.Common.Math.Ast.product.ExpExpression) ? (!(this is global::Lanrotor.Common.Math.Ast.product.DivideExpression) ? 0 : 1) : 2;
        if (id != (!(right is global::Lanrotor.Common.Math.Ast.product.ExpExpression) ? (!(right is global::Lanrotor.Common.Math.Ast.product.DivideExpression) ? 0 : 1) : 2))
          return false;
        global::Lanrotor.Common.Math.Ast.product left = this;
        if (left is global::Lanrotor.Common.Math.Ast.product.MultiplyExpression)
        {
          global::Lanrotor.Common.Math.Ast.product.MultiplyExpression leftMultiplyExpression = (global::Lanrotor.Common.Math.Ast.product.MultiplyExpression) this;
          global::Lanrotor.Common.Math.Ast.product.MultiplyExpression rightMultiplyExpression = (global::Lanrotor.Common.Math.Ast.product.MultiplyExpression) right;
          global::Lanrotor.Common.Math.Ast.product leftProduct = leftMultiplyExpression.item1;
          global::Lanrotor.Common.Math.Ast.product rightProduct = rightMultiplyExpression.item1;
          if (!leftProduct.Equals(rightProduct, comp))
            return false;
          global::Lanrotor.Common.Math.Ast.exp leftExp = leftMultiplyExpression.item2;
          global::Lanrotor.Common.Math.Ast.exp rightExp = rightMultiplyExpression.item2;
          return leftExp.Equals(rightExp, comp);
        }
        else if (left is global::Lanrotor.Common.Math.Ast.product.DivideExpression)
        {
          global::Lanrotor.Common.Math.Ast.product.DivideExpression leftDivideExpression = (global::Lanrotor.Common.Math.Ast.product.DivideExpression) this;
          global::Lanrotor.Common.Math.Ast.product.DivideExpression rightDivideExpression = (global::Lanrotor.Common.Math.Ast.product.DivideExpression) right;
          global::Lanrotor.Common.Math.Ast.product leftProduct = leftDivideExpression.item1;
          global::Lanrotor.Common.Math.Ast.product rightProduct = rightDivideExpression.item1;
          if (!leftProduct.Equals(rightProduct, comp))
            return false;
          global::Lanrotor.Common.Math.Ast.exp leftExp = leftDivideExpression.item2;
          global::Lanrotor.Common.Math.Ast.exp rightExp = rightDivideExpression.item2;
          return leftExp.Equals(rightExp, comp);
        }
        else
        {
          global::Lanrotor.Common.Math.Ast.product.ExpExpression leftExpExpression = (global::Lanrotor.Common.Math.Ast.product.ExpExpression) this;
          global::Lanrotor.Common.Math.Ast.product.ExpExpression rightExpExpression = (global::Lanrotor.Common.Math.Ast.product.ExpExpression) right;
          global::Lanrotor.Common.Math.Ast.exp leftExp = leftExpExpression.item;
          global::Lanrotor.Common.Math.Ast.exp rightExp = rightExpExpression.item;
          return leftExp.Equals(rightExp, comp);
        }
      }

      /// <summary>
      /// Typed equality, used by term's typed Equals for product children. Each child uses its own
      /// typed Equals, down to atom.Equals(atom) and its NaN rule.
      /// </summary>
      public bool Equals(global::Lanrotor.Common.Math.Ast.product obj)
      {
        if (this == null)
          return obj == null;
        if (obj == null)
          return false;
        int id = !(this is global::Lanrotor.Common.Math.Ast.product.ExpExpression) ? (!(this is global::Lanrotor.Common.Math.Ast.product.DivideExpression) ? 0 : 1) : 2;
        if (id != (!(obj is global::Lanrotor.Common.Math.Ast.product.ExpExpression) ? (!(obj is global::Lanrotor.Common.Math.Ast.product.DivideExpression) ? 0 : 1) : 2))
          return false;
        global::Lanrotor.Common.Math.Ast.product left = this;
        if (left is global::Lanrotor.Common.Math.Ast.product.MultiplyExpression)
        {
          global::Lanrotor.Common.Math.Ast.product.MultiplyExpression leftMultiplyExpression = (global::Lanrotor.Common.Math.Ast.product.MultiplyExpression) this;
          global::Lanrotor.Common.Math.Ast.product.MultiplyExpression rightMultiplyExpression = (global::Lanrotor.Common.Math.Ast.product.MultiplyExpression) obj;
          if (!leftMultiplyExpression.item1.Equals(rightMultiplyExpression.item1))
            return false;
          return leftMultiplyExpression.item2.Equals(rightMultiplyExpression.item2);
        }
        else if (left is global::Lanrotor.Common.Math.Ast.product.DivideExpression)
        {
          global::Lanrotor.Common.Math.Ast.product.DivideExpression leftDivideExpression = (global::Lanrotor.Common.Math.Ast.product.DivideExpression) this;
          global::Lanrotor.Common.Math.Ast.product.DivideExpression rightDivideExpression = (global::Lanrotor.Common.Math.Ast.product.DivideExpression) obj;
          if (!leftDivideExpression.item1.Equals(rightDivideExpression.item1))
            return false;
          return leftDivideExpression.item2.Equals(rightDivideExpression.item2);
        }
        else
        {
          global::Lanrotor.Common.Math.Ast.product.ExpExpression leftExpExpression = (global::Lanrotor.Common.Math.Ast.product.ExpExpression) this;
          global::Lanrotor.Common.Math.Ast.product.ExpExpression rightExpExpression = (global::Lanrotor.Common.Math.Ast.product.ExpExpression) obj;
          return leftExpExpression.item.Equals(rightExpExpression.item);
        }
      }

      /// <summary>
      /// Object override: null or a non-product returns false; anything else goes to the typed
      /// Equals.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        global::Lanrotor.Common.Math.Ast.product other = obj as global::Lanrotor.Common.Math.Ast.product;
        if (other != null)
          return this.Equals(other);
        else
          return false;
      }

      /// <summary>
      /// Case 0 of product: a product times an exp, both held in readonly fields.
      /// </summary>
      [SpecialName]
      [Serializable]
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.product.MultiplyExpressionProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal class MultiplyExpression : global::Lanrotor.Common.Math.Ast.product
      {
        /// <summary>
        /// The left factor is a product, so multiplication and division chain to the left.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.product item1;
        /// <summary>
        /// The right factor belongs to the exp layer, one level down.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.exp item2;

        [DebuggerNonUserCode]
        internal MultiplyExpression(global::Lanrotor.Common.Math.Ast.product item1, global::Lanrotor.Common.Math.Ast.exp item2)
        {
          this.item1 = item1;
          this.item2 = item2;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
        [DebuggerNonUserCode]
        internal global::Lanrotor.Common.Math.Ast.product Item1
        {
          [DebuggerNonUserCode] get
          {
            return this.item1;
          }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 1)]
        [DebuggerNonUserCode]
        internal global::Lanrotor.Common.Math.Ast.exp Item2
        {
          [DebuggerNonUserCode] get
          {
            return this.item2;
          }
        }
      }

      /// <summary>
      /// Case 1 of product. Its fields match MultiplyExpression, so only the class gives the case
      /// number.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.product.DivideExpressionProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal class DivideExpression : global::Lanrotor.Common.Math.Ast.product
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.product item1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.exp item2;

        [DebuggerNonUserCode]
        internal DivideExpression(global::Lanrotor.Common.Math.Ast.product item1, global::Lanrotor.Common.Math.Ast.exp item2)
        {
          this.item1 = item1;
          this.item2 = item2;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        internal global::Lanrotor.Common.Math.Ast.product Item1
        {
          [DebuggerNonUserCode] get
          {
            return this.item1;
          }
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 1)]
        internal global::Lanrotor.Common.Math.Ast.exp Item2
        {
          [DebuggerNonUserCode] get
          {
            return this.item2;
          }
        }
      }

      /// <summary>
      /// Case 2 of product, wrapping one exp in the field named item.
      /// </summary>
      [SpecialName]
      [Serializable]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.product.ExpExpressionProxy))]
      internal class ExpExpression : global::Lanrotor.Common.Math.Ast.product
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.exp item;

        [DebuggerNonUserCode]
        internal ExpExpression(global::Lanrotor.Common.Math.Ast.exp item)
        {
          this.item = item;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
        [DebuggerNonUserCode]
        internal global::Lanrotor.Common.Math.Ast.exp Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }
      }

      /// <summary>
      /// Debugger view that shows Item1 and Item2 of a MultiplyExpression.
      /// </summary>
      [SpecialName]
      internal class MultiplyExpressionProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.product.MultiplyExpression _obj;

        [DebuggerNonUserCode]
        public MultiplyExpressionProxy(global::Lanrotor.Common.Math.Ast.product.MultiplyExpression obj)
        {
          this._obj = obj;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
        public global::Lanrotor.Common.Math.Ast.product Item1
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item1;
          }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 1)]
        [DebuggerNonUserCode]
        public global::Lanrotor.Common.Math.Ast.exp Item2
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item2;
          }
        }
      }

      /// <summary>
      /// Debugger view that shows Item1 and Item2 of a DivideExpression.
      /// </summary>
      [SpecialName]
      internal class DivideExpressionProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.product.DivideExpression _obj;

        [DebuggerNonUserCode]
        public DivideExpressionProxy(global::Lanrotor.Common.Math.Ast.product.DivideExpression obj)
        {
          this._obj = obj;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        public global::Lanrotor.Common.Math.Ast.product Item1
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item1;
          }
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 1)]
        public global::Lanrotor.Common.Math.Ast.exp Item2
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item2;
          }
        }
      }

      /// <summary>
      /// Debugger view that shows the single Item of an ExpExpression.
      /// </summary>
      [SpecialName]
      internal class ExpExpressionProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.product.ExpExpression _obj;

        [DebuggerNonUserCode]
        public ExpExpressionProxy(global::Lanrotor.Common.Math.Ast.product.ExpExpression obj)
        {
          this._obj = obj;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
        [DebuggerNonUserCode]
        public global::Lanrotor.Common.Math.Ast.exp Item
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }
    }

    /// <summary>
    /// Exponent layer with two cases: PowExpression pairs an exp with an atom, and AtomExpression
    /// wraps one atom. The case number is 1 for AtomExpression and 0 for anything else.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType | global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
    [Serializable]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    internal abstract class exp : IEquatable<global::Lanrotor.Common.Math.Ast.exp>, IStructuralEquatable, IComparable<global::Lanrotor.Common.Math.Ast.exp>, IComparable, IStructuralComparable
    {
      [DebuggerNonUserCode]
      internal exp()
      {
      }

      /// <summary>
      /// Case 0: the exp child comes first and the atom second. Because the first child is again an
      /// exp, a chain nests on the left, as in Pow(Pow(AtomExpression(a), b), c) with a, b and c as
      /// atoms.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
      internal static global::Lanrotor.Common.Math.Ast.exp NewPowExpression(global::Lanrotor.Common.Math.Ast.exp item1, global::Lanrotor.Common.Math.Ast.atom item2)
      {
        return new global::Lanrotor.Common.Math.Ast.exp.PowExpression(item1, item2);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool IsPowExpression
      {
        [DebuggerNonUserCode] get
        {
          return this is global::Lanrotor.Common.Math.Ast.exp.PowExpression;
        }
      }

      /// <summary>
      /// Case 1, where the exp layer passes into the atom layer.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
      internal static global::Lanrotor.Common.Math.Ast.exp NewAtomExpression(global::Lanrotor.Common.Math.Ast.atom item)
      {
        return new global::Lanrotor.Common.Math.Ast.exp.AtomExpression(item);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool IsAtomExpression
      {
        [DebuggerNonUserCode] get
        {
          return this is global::Lanrotor.Common.Math.Ast.exp.AtomExpression;
        }
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal int Tag
      {
        [DebuggerNonUserCode] get
        {
          // With only two cases, one type test gives the number: 1 for AtomExpression, 0
          // otherwise, which with the cases shown is PowExpression.
          return !(this is global::Lanrotor.Common.Math.Ast.exp.AtomExpression) ? 0 : 1;
        }
      }

      [DebuggerNonUserCode]
      [SpecialName]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Lanrotor.Common.Math.Ast.exp, string>>(new PrintfFormat<FSharpFunc<global::Lanrotor.Common.Math.Ast.exp, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Lanrotor.Common.Math.Ast.exp, string>>(new PrintfFormat<FSharpFunc<global::Lanrotor.Common.Math.Ast.exp, string>, Unit, string, string, global::Lanrotor.Common.Math.Ast.exp>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Plain ordering: Pow sorts before Atom. The same-case work is written inline instead of in
      /// a helper, and the child calls use the structural overload with the F# generic comparer, as
      /// CompareTerms and CompareProducts do.
      /// </summary>
      public int CompareTo(global::Lanrotor.Common.Math.Ast.exp obj)
      {
        if (this == null)
          return obj == null ? 0 : -1;
        if (obj == null)
          return 1;
        int id = !(this is global::Lanrotor.Common.Math.Ast.exp.AtomExpression) ? 0 : 1;
        int other = !(obj is global::Lanrotor.Common.Math.Ast.exp.AtomExpression) ? 0 : 1;
        if (id == other)
        {
          // Equal tags: Pow pairs are ordered by the exp child and then by the atom; otherwise
          // both sides are AtomExpression.
          if (this is global::Lanrotor.Common.Math.Ast.exp.PowExpression)
          {
            global::Lanrotor.Common.Math.Ast.exp.PowExpression leftPowExpression = (global::Lanrotor.Common.Math.Ast.exp.PowExpression) this;
            global::Lanrotor.Common.Math.Ast.exp.PowExpression rightPowExpression = (global::Lanrotor.Common.Math.Ast.exp.PowExpression) obj;
            IComparer powExpComparer = LanguagePrimitives.GenericComparer;
            global::Lanrotor.Common.Math.Ast.exp leftPowExp = leftPowExpression.item1;
            global::Lanrotor.Common.Math.Ast.exp rightPowExp = rightPowExpression.item1;
            int powExpOrder = leftPowExp.CompareTo(rightPowExp, powExpComparer);
            if (powExpOrder < 0)
              return powExpOrder;
            if (powExpOrder > 0)
              return powExpOrder;
            IComparer powAtomComparer = LanguagePrimitives.GenericComparer;
            global::Lanrotor.Common.Math.Ast.atom leftPowAtom = leftPowExpression.item2;
            global::Lanrotor.Common.Math.Ast.atom rightPowAtom = rightPowExpression.item2;
            return leftPowAtom.CompareTo(rightPowAtom, powAtomComparer);
          }
          // With matching tags and no Pow, both sides are AtomExpression, ordered by their wrapped
          // atoms.
          global::Lanrotor.Common.Math.Ast.exp.AtomExpression leftAtomExpression = (global::Lanrotor.Common.Math.Ast.exp.AtomExpression) this;
          global::Lanrotor.Common.Math.Ast.exp.AtomExpression rightAtomExpression = (global::Lanrotor.Common.Math.Ast.exp.AtomExpression) obj;
          IComparer atomComparer = LanguagePrimitives.GenericComparer;
          global::Lanrotor.Common.Math.Ast.atom leftAtom = leftAtomExpression.item;
          global::Lanrotor.Common.Math.Ast.atom rightAtom = rightAtomExpression.item;
          return leftAtom.CompareTo(rightAtom, atomComparer);
        }
        else
          return id - other;
      }

      /// <summary>
      /// The cast throws InvalidCastException for a non-exp object; null sorts first.
      /// </summary>
      public int CompareTo(object obj)
      {
        return this.CompareTo((global::Lanrotor.Common.Math.Ast.exp) obj);
      }

      /// <summary>
      /// Same rules as CompareTo(exp), but every child call receives the caller's comparer instead
      /// of the generic one.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        global::Lanrotor.Common.Math.Ast.exp right = (global::Lanrotor.Common.Math.Ast.exp) obj;
        if (this == null)
          return right == null ? 0 : -1;
        if (obj == null)
          return 1;
        int id = !(this is global::Lanrotor.Common.Math.Ast.exp.AtomExpression) ? 0 : 1;
        int other = !(right is global::Lanrotor.Common.Math.Ast.exp.AtomExpression) ? 0 : 1;
        if (id == other)
        {
          if (this is global::Lanrotor.Common.Math.Ast.exp.PowExpression)
          {
            global::Lanrotor.Common.Math.Ast.exp.PowExpression leftPowExpression = (global::Lanrotor.Common.Math.Ast.exp.PowExpression) this;
            global::Lanrotor.Common.Math.Ast.exp.PowExpression rightPowExpression = (global::Lanrotor.Common.Math.Ast.exp.PowExpression) right;
            global::Lanrotor.Common.Math.Ast.exp leftPowExp = leftPowExpression.item1;
            global::Lanrotor.Common.Math.Ast.exp rightPowExp = rightPowExpression.item1;
            int powExpOrder = leftPowExp.CompareTo(rightPowExp, comp);
            if (powExpOrder < 0)
              return powExpOrder;
            if (powExpOrder > 0)
              return powExpOrder;
            global::Lanrotor.Common.Math.Ast.atom leftPowAtom = leftPowExpression.item2;
            global::Lanrotor.Common.Math.Ast.atom rightPowAtom = rightPowExpression.item2;
            return leftPowAtom.CompareTo(rightPowAtom, comp);
          }
          global::Lanrotor.Common.Math.Ast.exp.AtomExpression leftAtomExpression = (global::Lanrotor.Common.Math.Ast.exp.AtomExpression) this;
          global::Lanrotor.Common.Math.Ast.exp.AtomExpression rightAtomExpression = (global::Lanrotor.Common.Math.Ast.exp.AtomExpression) right;
          global::Lanrotor.Common.Math.Ast.atom leftAtom = leftAtomExpression.item;
          global::Lanrotor.Common.Math.Ast.atom rightAtom = rightAtomExpression.item;
          return leftAtom.CompareTo(rightAtom, comp);
        }
        else
          return id - other;
      }

      /// <summary>
      /// Pow folds item2, the atom, and then item1 from seed 0. AtomExpression folds its atom once
      /// from seed 1, which adds 64. A null receiver gives 0.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
          return 0;
        int hash = 0;
        // This branch tests for PowExpression, unlike CompareTo and Equals, which test for
        // AtomExpression, so here anything that is not Pow is cast to AtomExpression.
        if (!(this is global::Lanrotor.Common.Math.Ast.exp.PowExpression))
        {
          global::Lanrotor.Common.Math.Ast.exp.AtomExpression atomExpression = (global::Lanrotor.Common.Math.Ast.exp.AtomExpression) this;
          hash = 1;
          hash = -1640531527 + (atomExpression.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        else
        {
          global::Lanrotor.Common.Math.Ast.exp.PowExpression powExpression = (global::Lanrotor.Common.Math.Ast.exp.PowExpression) this;
          // With seed 0 both shift terms are 0, so the first fold is just -1640531527 +
          // hash(atom), and the exp child is folded on top of that.
          hash = 0;
          hash = -1640531527 + (powExpression.item2.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (powExpression.item1.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
      }

      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Equality with a comparer: the tags must match, then Pow compares the exp and then the
      /// atom, and Atom compares the wrapped atoms, each with the comparer.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this == null)
          return obj == null;
        global::Lanrotor.Common.Math.Ast.exp right = obj as global::Lanrotor.Common.Math.Ast.exp;
        if (right == null)
          return false;
        int id = !(this is global::Lanrotor.Common.Math.Ast.exp.AtomExpression) ? 0 : 1;
        if (id != (!(right is global::Lanrotor.Common.Math.Ast.exp.AtomExpression) ? 0 : 1))
          return false;
        if (this is global::Lanrotor.Common.Math.Ast.exp.PowExpression)
        {
          global::Lanrotor.Common.Math.Ast.exp.PowExpression leftPowExpression = (global::Lanrotor.Common.Math.Ast.exp.PowExpression) this;
          global::Lanrotor.Common.Math.Ast.exp.PowExpression rightPowExpression = (global::Lanrotor.Common.Math.Ast.exp.PowExpression) right;
          global::Lanrotor.Common.Math.Ast.exp leftPowExp = leftPowExpression.item1;
          global::Lanrotor.Common.Math.Ast.exp rightPowExp = rightPowExpression.item1;
          if (!leftPowExp.Equals(rightPowExp, comp))
            return false;
          global::Lanrotor.Common.Math.Ast.atom leftPowAtom = leftPowExpression.item2;
          global::Lanrotor.Common.Math.Ast.atom rightPowAtom = rightPowExpression.item2;
          return leftPowAtom.Equals(rightPowAtom, comp);
        }
        global::Lanrotor.Common.Math.Ast.exp.AtomExpression leftAtomExpression = (global::Lanrotor.Common.Math.Ast.exp.AtomExpression) this;
        global::Lanrotor.Common.Math.Ast.exp.AtomExpression rightAtomExpression = (global::Lanrotor.Common.Math.Ast.exp.AtomExpression) right;
        global::Lanrotor.Common.Math.Ast.atom leftAtom = leftAtomExpression.item;
        global::Lanrotor.Common.Math.Ast.atom rightAtom = rightAtomExpression.item;
        return leftAtom.Equals(rightAtom, comp);
      }

      /// <summary>
      /// Typed equality. The atom children go through atom.Equals(atom), where two NaN floats are
      /// equal to each other.
      /// </summary>
      public bool Equals(global::Lanrotor.Common.Math.Ast.exp obj)
      {
        if (this == null)
          return obj == null;
        if (obj == null)
          return false;
        int id = !(this is global::Lanrotor.Common.Math.Ast.exp.AtomExpression) ? 0 : 1;
        if (id != (!(obj is global::Lanrotor.Common.Math.Ast.exp.AtomExpression) ? 0 : 1))
          return false;
        if (this is global::Lanrotor.Common.Math.Ast.exp.PowExpression)
        {
          global::Lanrotor.Common.Math.Ast.exp.PowExpression leftPowExpression = (global::Lanrotor.Common.Math.Ast.exp.PowExpression) this;
          global::Lanrotor.Common.Math.Ast.exp.PowExpression rightPowExpression = (global::Lanrotor.Common.Math.Ast.exp.PowExpression) obj;
          if (!leftPowExpression.item1.Equals(rightPowExpression.item1))
            return false;
          return leftPowExpression.item2.Equals(rightPowExpression.item2);
        }
        global::Lanrotor.Common.Math.Ast.exp.AtomExpression leftAtomExpression = (global::Lanrotor.Common.Math.Ast.exp.AtomExpression) this;
        global::Lanrotor.Common.Math.Ast.exp.AtomExpression rightAtomExpression = (global::Lanrotor.Common.Math.Ast.exp.AtomExpression) obj;
        return leftAtomExpression.item.Equals(rightAtomExpression.item);
      }

      /// <summary>
      /// Object override: null or a non-exp gives false.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        global::Lanrotor.Common.Math.Ast.exp other = obj as global::Lanrotor.Common.Math.Ast.exp;
        if (other != null)
          return this.Equals(other);
        else
          return false;
      }

      /// <summary>
      /// Case 0 of exp: an exp paired with an atom, both readonly.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.exp.PowExpressionProxy))]
      internal class PowExpression : global::Lanrotor.Common.Math.Ast.exp
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.exp item1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.atom item2;

        [DebuggerNonUserCode]
        internal PowExpression(global::Lanrotor.Common.Math.Ast.exp item1, global::Lanrotor.Common.Math.Ast.atom item2)
        {
          this.item1 = item1;
          this.item2 = item2;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
        internal global::Lanrotor.Common.Math.Ast.exp Item1
        {
          [DebuggerNonUserCode] get
          {
            return this.item1;
          }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 1)]
        [DebuggerNonUserCode]
        internal global::Lanrotor.Common.Math.Ast.atom Item2
        {
          [DebuggerNonUserCode] get
          {
            return this.item2;
          }
        }
      }

      /// <summary>
      /// Case 1 of exp, holding one atom.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.exp.AtomExpressionProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal class AtomExpression : global::Lanrotor.Common.Math.Ast.exp
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.atom item;

        [DebuggerNonUserCode]
        internal AtomExpression(global::Lanrotor.Common.Math.Ast.atom item)
        {
          this.item = item;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        internal global::Lanrotor.Common.Math.Ast.atom Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }
      }

      /// <summary>
      /// Debugger view that shows Item1 and Item2 of a PowExpression.
      /// </summary>
      [SpecialName]
      internal class PowExpressionProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.exp.PowExpression _obj;

        [DebuggerNonUserCode]
        public PowExpressionProxy(global::Lanrotor.Common.Math.Ast.exp.PowExpression obj)
        {
          this._obj = obj;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
        public global::Lanrotor.Common.Math.Ast.exp Item1
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item1;
          }
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 1)]
        [DebuggerNonUserCode]
        public global::Lanrotor.Common.Math.Ast.atom Item2
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item2;
          }
        }
      }

      /// <summary>
      /// Debugger view that shows the single Item of an AtomExpression.
      /// </summary>
      [SpecialName]
      internal class AtomExpressionProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.exp.AtomExpression _obj;

        [DebuggerNonUserCode]
        public AtomExpressionProxy(global::Lanrotor.Common.Math.Ast.exp.AtomExpression obj)
        {
          this._obj = obj;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        public global::Lanrotor.Common.Math.Ast.atom Item
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }
    }

    /// <summary>
    /// Leaf layer with seven cases. Identifier holds a string and Float a double; the other five
    /// each wrap a whole term, which is how a full expression nests back inside the lowest layer.
    /// Unlike the other three types, the case number is stored in _tag at construction and read
    /// through Tag.
    /// </summary>
    [Serializable]
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.SumType | global::Microsoft.FSharp.Core.SourceConstructFlags.NonPublicRepresentation)]
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    internal abstract class atom : IEquatable<global::Lanrotor.Common.Math.Ast.atom>, IStructuralEquatable, IComparable<global::Lanrotor.Common.Math.Ast.atom>, IComparable, IStructuralComparable
    {
      /// <summary>
      /// Case number from 0 to 6, set once through the base constructor call in each case class.
      /// CompareTo and Equals compare it directly.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;

      /// <summary>
      /// Each case class passes its own fixed number, for example Float passes 1 and Negate 6, so
      /// Tag never needs a type test.
      /// </summary>
      [DebuggerNonUserCode]
      internal atom(int _tag)
        : base()
      {
        this._tag = _tag;
      }

      /// <summary>
      /// Case 0 stores the string as given. Null is accepted: ordinal comparison puts a null name
      /// before any other, and string.Equals treats two nulls as equal.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 0)]
      internal static global::Lanrotor.Common.Math.Ast.atom NewIdentifier(string item)
      {
        return new global::Lanrotor.Common.Math.Ast.atom.Identifier(item);
      }

      /// <summary>
      /// Tests the stored tag rather than the runtime class; IsFloat and the properties after it
      /// compare against 1 to 6 the same way.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsIdentifier
      {
        [DebuggerNonUserCode] get
        {
          return this.Tag == 0;
        }
      }

      /// <summary>
      /// Case 1 stores the double as given, including NaN and infinities. The NaN case gets its own
      /// handling in CompareTo and in the typed Equals.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 1)]
      internal static global::Lanrotor.Common.Math.Ast.atom NewFloat(double item)
      {
        return new global::Lanrotor.Common.Math.Ast.atom.Float(item);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsFloat
      {
        [DebuggerNonUserCode] get
        {
          return this.Tag == 1;
        }
      }

      /// <summary>
      /// Case 2 wraps a term. Cases 2 to 6 all carry exactly one term, so only the case number
      /// tells LogFunction(t), SinFunction(t), CosFunction(t), Term(t) and Negate(t) apart in
      /// ordering, equality and hashing.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 2)]
      internal static global::Lanrotor.Common.Math.Ast.atom NewLogFunction(global::Lanrotor.Common.Math.Ast.term item)
      {
        return new global::Lanrotor.Common.Math.Ast.atom.LogFunction(item);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool IsLogFunction
      {
        [DebuggerNonUserCode] get
        {
          return this.Tag == 2;
        }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 3)]
      internal static global::Lanrotor.Common.Math.Ast.atom NewSinFunction(global::Lanrotor.Common.Math.Ast.term item)
      {
        return new global::Lanrotor.Common.Math.Ast.atom.SinFunction(item);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool IsSinFunction
      {
        [DebuggerNonUserCode] get
        {
          return this.Tag == 3;
        }
      }

      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 4)]
      internal static global::Lanrotor.Common.Math.Ast.atom NewCosFunction(global::Lanrotor.Common.Math.Ast.term item)
      {
        return new global::Lanrotor.Common.Math.Ast.atom.CosFunction(item);
      }

      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal bool IsCosFunction
      {
        [DebuggerNonUserCode] get
        {
          return this.Tag == 4;
        }
      }

      /// <summary>
      /// Case 5 wraps a term with no further operator, so a full term can stand where an atom is
      /// expected.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 5)]
      internal static global::Lanrotor.Common.Math.Ast.atom NewTerm(global::Lanrotor.Common.Math.Ast.term item)
      {
        return new global::Lanrotor.Common.Math.Ast.atom.Term(item);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsTerm
      {
        [DebuggerNonUserCode] get
        {
          return this.Tag == 5;
        }
      }

      /// <summary>
      /// Case 6 has the highest number, so in ordering, which starts from the tag difference,
      /// Negate sorts after every other atom case.
      /// </summary>
      [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.UnionCase, 6)]
      internal static global::Lanrotor.Common.Math.Ast.atom NewNegate(global::Lanrotor.Common.Math.Ast.term item)
      {
        return new global::Lanrotor.Common.Math.Ast.atom.Negate(item);
      }

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      [DebuggerNonUserCode]
      internal bool IsNegate
      {
        [DebuggerNonUserCode] get
        {
          return this.Tag == 6;
        }
      }

      /// <summary>
      /// Returns the stored _tag. The switches in CompareTo, GetHashCode and Equals dispatch on
      /// this value.
      /// </summary>
      [DebuggerNonUserCode]
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int Tag
      {
        [DebuggerNonUserCode] get
        {
          return this._tag;
        }
      }

      [DebuggerNonUserCode]
      [SpecialName]
      internal object __DebugDisplay()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Lanrotor.Common.Math.Ast.atom, string>>(new PrintfFormat<FSharpFunc<global::Lanrotor.Common.Math.Ast.atom, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
      }

      public override string ToString()
      {
        return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<global::Lanrotor.Common.Math.Ast.atom, string>>(new PrintfFormat<FSharpFunc<global::Lanrotor.Common.Math.Ast.atom, string>, Unit, string, string, global::Lanrotor.Common.Math.Ast.atom>("%+A")).Invoke(this);
      }

      /// <summary>
      /// Plain ordering: the tag difference comes first, so Identifier &lt; Float &lt; LogFunction
      /// &lt; SinFunction &lt; CosFunction &lt; Term &lt; Negate, and within a case the payload
      /// decides: ordinal string order, numeric double order, or the structural order of the
      /// wrapped terms with the generic comparer.
      /// </summary>
      public int CompareTo(global::Lanrotor.Common.Math.Ast.atom obj)
      {
        if (this == null)
          return obj == null ? 0 : -1;
        if (obj == null)
          return 1;
        // Reads the fields directly; both were fixed at construction.
        int id = this._tag;
        int other = obj._tag;
        if (id == other)
        {
          // Switch on the shared tag. Each case casts both sides to the same class, which the tag
          // match guarantees.
          switch (this.Tag)
          {
            case 0:
              global::Lanrotor.Common.Math.Ast.atom.Identifier leftIdentifier = (global::Lanrotor.Common.Math.Ast.atom.Identifier) this;
              global::Lanrotor.Common.Math.Ast.atom.Identifier rightIdentifier = (global::Lanrotor.Common.Math.Ast.atom.Identifier) obj;
              // Ordinal comparison of UTF-16 code units, not culture-aware, so "Z" sorts before
              // "a" and a null name before any non-null one. Only the sign matters, since the
              // magnitude is not limited to -1 or 1.
              return string.CompareOrdinal(leftIdentifier.item, rightIdentifier.item);
            case 1:
              global::Lanrotor.Common.Math.Ast.atom.Float leftFloat = (global::Lanrotor.Common.Math.Ast.atom.Float) this;
              global::Lanrotor.Common.Math.Ast.atom.Float rightFloat = (global::Lanrotor.Common.Math.Ast.atom.Float) obj;
              IComparer floatComparer = LanguagePrimitives.GenericComparer;
              double leftValue = leftFloat.item;
              double rightValue = rightFloat.item;
              // Ordered pairs of doubles are settled here: 1.5 against 2.0 gives -1, and 2.0
              // against 1.5 gives 1.
              if (leftValue < rightValue)
                return -1;
              if (leftValue > rightValue)
                return 1;
              // Equal values give 0, and 0.0 against -0.0 counts as equal. The helper call is
              // reached only when neither <, > nor == holds, which happens only when at least one
              // side is NaN.
              return leftValue == rightValue ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(floatComparer, leftValue, rightValue);
            case 2:
              global::Lanrotor.Common.Math.Ast.atom.LogFunction leftLogFunction = (global::Lanrotor.Common.Math.Ast.atom.LogFunction) this;
              global::Lanrotor.Common.Math.Ast.atom.LogFunction rightLogFunction = (global::Lanrotor.Common.Math.Ast.atom.LogFunction) obj;
              IComparer logFunctionComparer = LanguagePrimitives.GenericComparer;
              global::Lanrotor.Common.Math.Ast.term leftInnerTerm = leftLogFunction.item;
              global::Lanrotor.Common.Math.Ast.term rightInnerTerm = rightLogFunction.item;
              // Log pair: the order of the two wrapped terms, through the structural term overload
              // with the F# generic comparer.
              return leftInnerTerm.CompareTo(rightInnerTerm, logFunctionComparer);
            case 3:
              global::Lanrotor.Common.Math.Ast.atom.SinFunction leftSinFunction = (global::Lanrotor.Common.Math.Ast.atom.SinFunction) this;
              global::Lanrotor.Common.Math.Ast.atom.SinFunction rightSinFunction = (global::Lanrotor.Common.Math.Ast.atom.SinFunction) obj;
              IComparer sinFunctionComparer = LanguagePrimitives.GenericComparer;
              // Cases 3 to 6 reuse the variables declared in case 2. In C# all switch sections
              // share one scope, and each case assigns the variables before reading them.
              leftInnerTerm = leftSinFunction.item;
              rightInnerTerm = rightSinFunction.item;
              return leftInnerTerm.CompareTo(rightInnerTerm, sinFunctionComparer);
            case 4:
              global::Lanrotor.Common.Math.Ast.atom.CosFunction leftCosFunction = (global::Lanrotor.Common.Math.Ast.atom.CosFunction) this;
              global::Lanrotor.Common.Math.Ast.atom.CosFunction rightCosFunction = (global::Lanrotor.Common.Math.Ast.atom.CosFunction) obj;
              IComparer cosFunctionComparer = LanguagePrimitives.GenericComparer;
              leftInnerTerm = leftCosFunction.item;
              rightInnerTerm = rightCosFunction.item;
              return leftInnerTerm.CompareTo(rightInnerTerm, cosFunctionComparer);
            case 5:
              global::Lanrotor.Common.Math.Ast.atom.Term leftTerm = (global::Lanrotor.Common.Math.Ast.atom.Term) this;
              global::Lanrotor.Common.Math.Ast.atom.Term rightTerm = (global::Lanrotor.Common.Math.Ast.atom.Term) obj;
              IComparer termComparer = LanguagePrimitives.GenericComparer;
              leftInnerTerm = leftTerm.item;
              rightInnerTerm = rightTerm.item;
              return leftInnerTerm.CompareTo(rightInnerTerm, termComparer);
            case 6:
              global::Lanrotor.Common.Math.Ast.atom.Negate leftNegate = (global::Lanrotor.Common.Math.Ast.atom.Negate) this;
              global::Lanrotor.Common.Math.Ast.atom.Negate rightNegate = (global::Lanrotor.Common.Math.Ast.atom.Negate) obj;
              IComparer negateComparer = LanguagePrimitives.GenericComparer;
              leftInnerTerm = leftNegate.item;
              rightInnerTerm = rightNegate.item;
              return leftInnerTerm.CompareTo(rightInnerTerm, negateComparer);
          }
        }
        // Reached when the tags differ, giving the raw difference, for example Identifier against
        // Negate gives 0 - 6 = -6. With equal tags outside 0 to 6, the switch matches nothing and
        // this returns 0.
        return id - other;
      }

      public int CompareTo(object obj)
      {
        return this.CompareTo((global::Lanrotor.Common.Math.Ast.atom) obj);
      }

      /// <summary>
      /// Same as CompareTo(atom), except that every inner call, including the NaN fallback for
      /// Float, receives the caller's comparer.
      /// </summary>
      public int CompareTo(object obj, IComparer comp)
      {
        // The cast comes first: a non-atom object throws InvalidCastException, while null passes
        // and sorts first.
        global::Lanrotor.Common.Math.Ast.atom right = (global::Lanrotor.Common.Math.Ast.atom) obj;
        if (this == null)
          return right == null ? 0 : -1;
        if (obj == null)
          return 1;
        int id = this._tag;
        int other = right._tag;
        if (id == other)
        {
          switch (this.Tag)
          {
            case 0:
              global::Lanrotor.Common.Math.Ast.atom.Identifier leftIdentifier = (global::Lanrotor.Common.Math.Ast.atom.Identifier) this;
              global::Lanrotor.Common.Math.Ast.atom.Identifier rightIdentifier = (global::Lanrotor.Common.Math.Ast.atom.Identifier) right;
              return string.CompareOrdinal(leftIdentifier.item, rightIdentifier.item);
            case 1:
              global::Lanrotor.Common.Math.Ast.atom.Float leftFloat = (global::Lanrotor.Common.Math.Ast.atom.Float) this;
              global::Lanrotor.Common.Math.Ast.atom.Float rightFloat = (global::Lanrotor.Common.Math.Ast.atom.Float) right;
              double leftValue = leftFloat.item;
              double rightValue = rightFloat.item;
              if (leftValue < rightValue)
                return -1;
              if (leftValue > rightValue)
                return 1;
              // Here the NaN fallback uses the supplied comp, so the caller's comparer decides how
              // NaN orders, whereas CompareTo(atom) always uses the generic comparer.
              return leftValue == rightValue ? 0 : LanguagePrimitives.HashCompare.GenericComparisonWithComparerIntrinsic<double>(comp, leftValue, rightValue);
            case 2:
              global::Lanrotor.Common.Math.Ast.atom.LogFunction leftLogFunction = (global::Lanrotor.Common.Math.Ast.atom.LogFunction) this;
              global::Lanrotor.Common.Math.Ast.atom.LogFunction rightLogFunction = (global::Lanrotor.Common.Math.Ast.atom.LogFunction) right;
              global::Lanrotor.Common.Math.Ast.term leftInnerTerm = leftLogFunction.item;
              global::Lanrotor.Common.Math.Ast.term rightInnerTerm = rightLogFunction.item;
              return leftInnerTerm.CompareTo(rightInnerTerm, comp);
            case 3:
              global::Lanrotor.Common.Math.Ast.atom.SinFunction leftSinFunction = (global::Lanrotor.Common.Math.Ast.atom.SinFunction) this;
              global::Lanrotor.Common.Math.Ast.atom.SinFunction rightSinFunction = (global::Lanrotor.Common.Math.Ast.atom.SinFunction) right;
              leftInnerTerm = leftSinFunction.item;
              rightInnerTerm = rightSinFunction.item;
              return leftInnerTerm.CompareTo(rightInnerTerm, comp);
            case 4:
              global::Lanrotor.Common.Math.Ast.atom.CosFunction leftCosFunction = (global::Lanrotor.Common.Math.Ast.atom.CosFunction) this;
              global::Lanrotor.Common.Math.Ast.atom.CosFunction rightCosFunction = (global::Lanrotor.Common.Math.Ast.atom.CosFunction) right;
              leftInnerTerm = leftCosFunction.item;
              rightInnerTerm = rightCosFunction.item;
              return leftInnerTerm.CompareTo(rightInnerTerm, comp);
            case 5:
              global::Lanrotor.Common.Math.Ast.atom.Term leftTerm = (global::Lanrotor.Common.Math.Ast.atom.Term) this;
              global::Lanrotor.Common.Math.Ast.atom.Term rightTerm = (global::Lanrotor.Common.Math.Ast.atom.Term) right;
              leftInnerTerm = leftTerm.item;
              rightInnerTerm = rightTerm.item;
              return leftInnerTerm.CompareTo(rightInnerTerm, comp);
            case 6:
              global::Lanrotor.Common.Math.Ast.atom.Negate leftNegate = (global::Lanrotor.Common.Math.Ast.atom.Negate) this;
              global::Lanrotor.Common.Math.Ast.atom.Negate rightNegate = (global::Lanrotor.Common.Math.Ast.atom.Negate) right;
              leftInnerTerm = leftNegate.item;
              rightInnerTerm = rightNegate.item;
              return leftInnerTerm.CompareTo(rightInnerTerm, comp);
          }
        }
        return id - other;
      }

      /// <summary>
      /// Hashes the payload and folds in the case number. Identifier hashes its string directly,
      /// Float goes through the F# hash helper with comp, and the term-carrying cases use the
      /// term's comparer-taking hash. A null receiver gives 0.
      /// </summary>
      public int GetHashCode(IEqualityComparer comp)
      {
        if (this == null)
          return 0;
        // Returned only through the default branch, which is reached only for a tag outside 0 to
        // 6.
        int hash = 0;
        switch (this.Tag)
        {
          case 0:
            global::Lanrotor.Common.Math.Ast.atom.Identifier identifier = (global::Lanrotor.Common.Math.Ast.atom.Identifier) this;
            int identifierSeed = 0;
            int goldenRatio = -1640531527;
            string name = identifier.item;
            int nameHash;
            if (name != null)
              nameHash = name.GetHashCode();
            else
              nameHash = 0;
            // With the seed identifierSeed = 0 the shift terms add nothing, so the result is
            // -1640531527 plus the string's own hash. A null name gives the constant alone. The
            // string is hashed without comp, so no comparer changes how names hash.
            return goldenRatio + ((int) ((uint) identifierSeed << 6) + (identifierSeed >> 2) + nameHash);
          case 1:
            global::Lanrotor.Common.Math.Ast.atom.Float @float = (global::Lanrotor.Common.Math.Ast.atom.Float) this;
            int floatSeed = 1;
            // Worked seed for Float: with floatSeed = 1, (1 << 6) + (1 >> 2) = 64 + 0 = 64, giving
            // -1640531527 + hash(value) + 64. Every case folds in its own number the same way, so
            // Log(t) and Sin(t) with the same t do not hash alike.
            return -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<double>(comp, @float.item) + (int) ((uint) floatSeed << 6) + (floatSeed >> 2));
          case 2:
            global::Lanrotor.Common.Math.Ast.atom.LogFunction logFunction = (global::Lanrotor.Common.Math.Ast.atom.LogFunction) this;
            int logFunctionSeed = 2;
            // With logFunctionSeed = 2 the fold adds 128 + 0 = 128. The later cases add 192 for 3,
            // 257 for 4, 321 for 5 and 385 for 6. The sums can leave int range; in the default
            // unchecked context they wrap.
            return -1640531527 + (logFunction.item.GetHashCode(comp) + (int) ((uint) logFunctionSeed << 6) + (logFunctionSeed >> 2));
          case 3:
            global::Lanrotor.Common.Math.Ast.atom.SinFunction sinFunction = (global::Lanrotor.Common.Math.Ast.atom.SinFunction) this;
            int sinFunctionSeed = 3;
            return -1640531527 + (sinFunction.item.GetHashCode(comp) + ((int) ((uint) sinFunctionSeed << 6) + (sinFunctionSeed >> 2)));
          case 4:
            global::Lanrotor.Common.Math.Ast.atom.CosFunction cosFunction = (global::Lanrotor.Common.Math.Ast.atom.CosFunction) this;
            int cosFunctionSeed = 4;
            return -1640531527 + (cosFunction.item.GetHashCode(comp) + ((int) ((uint) cosFunctionSeed << 6) + (cosFunctionSeed >> 2)));
          case 5:
            global::Lanrotor.Common.Math.Ast.atom.Term term = (global::Lanrotor.Common.Math.Ast.atom.Term) this;
            int termSeed = 5;
            return -1640531527 + (term.item.GetHashCode(comp) + ((int) ((uint) termSeed << 6) + (termSeed >> 2)));
          case 6:
            global::Lanrotor.Common.Math.Ast.atom.Negate negate = (global::Lanrotor.Common.Math.Ast.atom.Negate) this;
            int negateSeed = 6;
            return -1640531527 + (negate.item.GetHashCode(comp) + ((int) ((uint) negateSeed << 6) + (negateSeed >> 2)));
          default:
            return hash;
        }
      }

      /// <summary>
      /// Default hash, using the F# generic equality comparer.
      /// </summary>
      public sealed override int GetHashCode()
      {
        return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      }

      /// <summary>
      /// Equality with a comparer: a null or non-atom argument gives false, a tag mismatch gives
      /// false, and otherwise the payloads are compared. Identifier and Float pairs ignore comp;
      /// term payloads pass it on.
      /// </summary>
      public bool Equals(object obj, IEqualityComparer comp)
      {
        if (this == null)
          return obj == null;
        global::Lanrotor.Common.Math.Ast.atom right = obj as global::Lanrotor.Common.Math.Ast.atom;
        if (right == null)
          return false;
        int id = this._tag;
        int other = right._tag;
        if (id != other)
          return false;
        switch (this.Tag)
        {
          case 0:
            global::Lanrotor.Common.Math.Ast.atom.Identifier leftIdentifier = (global::Lanrotor.Common.Math.Ast.atom.Identifier) this;
            global::Lanrotor.Common.Math.Ast.atom.Identifier rightIdentifier = (global::Lanrotor.Common.Math.Ast.atom.Identifier) right;
            // Static string.Equals is ordinal and accepts nulls, so two null names are equal, and
            // null never equals a non-null name.
            return string.Equals(leftIdentifier.item, rightIdentifier.item);
          case 1:
            global::Lanrotor.Common.Math.Ast.atom.Float leftFloat = (global::Lanrotor.Common.Math.Ast.atom.Float) this;
            global::Lanrotor.Common.Math.Ast.atom.Float rightFloat = (global::Lanrotor.Common.Math.Ast.atom.Float) right;
            // Plain == on doubles: on this path NaN never equals NaN, while 0.0 equals -0.0.
            return leftFloat.item == rightFloat.item;
          case 2:
            global::Lanrotor.Common.Math.Ast.atom.LogFunction leftLogFunction = (global::Lanrotor.Common.Math.Ast.atom.LogFunction) this;
            global::Lanrotor.Common.Math.Ast.atom.LogFunction rightLogFunction = (global::Lanrotor.Common.Math.Ast.atom.LogFunction) right;
            global::Lanrotor.Common.Math.Ast.term leftInnerTerm = leftLogFunction.item;
            global::Lanrotor.Common.Math.Ast.term rightInnerTerm = rightLogFunction.item;
            return leftInnerTerm.Equals(rightInnerTerm, comp);
          case 3:
            global::Lanrotor.Common.Math.Ast.atom.SinFunction leftSinFunction = (global::Lanrotor.Common.Math.Ast.atom.SinFunction) this;
            global::Lanrotor.Common.Math.Ast.atom.SinFunction rightSinFunction = (global::Lanrotor.Common.Math.Ast.atom.SinFunction) right;
            leftInnerTerm = leftSinFunction.item;
            rightInnerTerm = rightSinFunction.item;
            return leftInnerTerm.Equals(rightInnerTerm, comp);
          case 4:
            global::Lanrotor.Common.Math.Ast.atom.CosFunction leftCosFunction = (global::Lanrotor.Common.Math.Ast.atom.CosFunction) this;
            global::Lanrotor.Common.Math.Ast.atom.CosFunction rightCosFunction = (global::Lanrotor.Common.Math.Ast.atom.CosFunction) right;
            leftInnerTerm = leftCosFunction.item;
            rightInnerTerm = rightCosFunction.item;
            return leftInnerTerm.Equals(rightInnerTerm, comp);
          case 5:
            global::Lanrotor.Common.Math.Ast.atom.Term leftTerm = (global::Lanrotor.Common.Math.Ast.atom.Term) this;
            global::Lanrotor.Common.Math.Ast.atom.Term rightTerm = (global::Lanrotor.Common.Math.Ast.atom.Term) right;
            leftInnerTerm = leftTerm.item;
            rightInnerTerm = rightTerm.item;
            return leftInnerTerm.Equals(rightInnerTerm, comp);
          case 6:
            global::Lanrotor.Common.Math.Ast.atom.Negate leftNegate = (global::Lanrotor.Common.Math.Ast.atom.Negate) this;
            global::Lanrotor.Common.Math.Ast.atom.Negate rightNegate = (global::Lanrotor.Common.Math.Ast.atom.Negate) right;
            leftInnerTerm = leftNegate.item;
            rightInnerTerm = rightNegate.item;
            return leftInnerTerm.Equals(rightInnerTerm, comp);
        }
        // Only reached for a tag outside 0 to 6, which no shown case class produces.
        return false;
      }

      /// <summary>
      /// Typed equality, reached from Equals(object) and from exp's typed Equals. It takes the same
      /// steps as the comparer overload except for Float, which has its own NaN rule.
      /// </summary>
      public bool Equals(global::Lanrotor.Common.Math.Ast.atom obj)
      {
        if (this == null)
          return obj == null;
        if (obj == null)
          return false;
        int id = this._tag;
        int other = obj._tag;
        if (id != other)
          return false;
        switch (this.Tag)
        {
          case 0:
            global::Lanrotor.Common.Math.Ast.atom.Identifier leftIdentifier = (global::Lanrotor.Common.Math.Ast.atom.Identifier) this;
            global::Lanrotor.Common.Math.Ast.atom.Identifier rightIdentifier = (global::Lanrotor.Common.Math.Ast.atom.Identifier) obj;
            return string.Equals(leftIdentifier.item, rightIdentifier.item);
          case 1:
            global::Lanrotor.Common.Math.Ast.atom.Float leftFloat = (global::Lanrotor.Common.Math.Ast.atom.Float) this;
            global::Lanrotor.Common.Math.Ast.atom.Float rightFloat = (global::Lanrotor.Common.Math.Ast.atom.Float) obj;
            double leftValue = leftFloat.item;
            double rightValue = rightFloat.item;
            // leftValue != leftValue is true only for NaN, so two NaN values count as equal here;
            // otherwise == decides, making 1.0 equal to 1.0 and 0.0 equal to -0.0.
            return (leftValue != leftValue && rightValue != rightValue) || leftValue == rightValue;
          case 2:
            global::Lanrotor.Common.Math.Ast.atom.LogFunction leftLogFunction = (global::Lanrotor.Common.Math.Ast.atom.LogFunction) this;
            global::Lanrotor.Common.Math.Ast.atom.LogFunction rightLogFunction = (global::Lanrotor.Common.Math.Ast.atom.LogFunction) obj;
            // Wrapped terms go through term.Equals(term), which keeps the typed path down the
            // whole subtree.
            return leftLogFunction.item.Equals(rightLogFunction.item);
          case 3:
            global::Lanrotor.Common.Math.Ast.atom.SinFunction leftSinFunction = (global::Lanrotor.Common.Math.Ast.atom.SinFunction) this;
            global::Lanrotor.Common.Math.Ast.atom.SinFunction rightSinFunction = (global::Lanrotor.Common.Math.Ast.atom.SinFunction) obj;
            return leftSinFunction.item.Equals(rightSinFunction.item);
          case 4:
            global::Lanrotor.Common.Math.Ast.atom.CosFunction leftCosFunction = (global::Lanrotor.Common.Math.Ast.atom.CosFunction) this;
            global::Lanrotor.Common.Math.Ast.atom.CosFunction rightCosFunction = (global::Lanrotor.Common.Math.Ast.atom.CosFunction) obj;
            return leftCosFunction.item.Equals(rightCosFunction.item);
          case 5:
            global::Lanrotor.Common.Math.Ast.atom.Term leftTerm = (global::Lanrotor.Common.Math.Ast.atom.Term) this;
            global::Lanrotor.Common.Math.Ast.atom.Term rightTerm = (global::Lanrotor.Common.Math.Ast.atom.Term) obj;
            return leftTerm.item.Equals(rightTerm.item);
          case 6:
            global::Lanrotor.Common.Math.Ast.atom.Negate leftNegate = (global::Lanrotor.Common.Math.Ast.atom.Negate) this;
            global::Lanrotor.Common.Math.Ast.atom.Negate rightNegate = (global::Lanrotor.Common.Math.Ast.atom.Negate) obj;
            return leftNegate.item.Equals(rightNegate.item);
          default:
            return false;
        }
      }

      /// <summary>
      /// Object override: null or a non-atom gives false; otherwise the typed path is taken, where
      /// NaN equals NaN.
      /// </summary>
      public sealed override bool Equals(object obj)
      {
        global::Lanrotor.Common.Math.Ast.atom other = obj as global::Lanrotor.Common.Math.Ast.atom;
        if (other != null)
          return this.Equals(other);
        else
          return false;
      }

      /// <summary>
      /// Case 0 of atom. It passes 0 to the base constructor and stores the string as given.
      /// </summary>
      [SpecialName]
      [Serializable]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.atom.IdentifierProxy))]
      internal class Identifier : global::Lanrotor.Common.Math.Ast.atom
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly string item;

        [DebuggerNonUserCode]
        internal Identifier(string item)
          : base(0)
        {
          this.item = item;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
        internal string Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }
      }

      /// <summary>
      /// Case 1 of atom. It passes 1 to the base constructor and stores the double.
      /// </summary>
      [SpecialName]
      [Serializable]
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.atom.FloatProxy))]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal class Float : global::Lanrotor.Common.Math.Ast.atom
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly double item;

        [DebuggerNonUserCode]
        internal Float(double item)
          : base(1)
        {
          this.item = item;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        [DebuggerNonUserCode]
        internal double Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }
      }

      /// <summary>
      /// Case 2 of atom. It wraps a term and passes 2 to the base constructor.
      /// </summary>
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.atom.LogFunctionProxy))]
      [Serializable]
      [SpecialName]
      internal class LogFunction : global::Lanrotor.Common.Math.Ast.atom
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.term item;

        [DebuggerNonUserCode]
        internal LogFunction(global::Lanrotor.Common.Math.Ast.term item)
          : base(2)
        {
          this.item = item;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
        [DebuggerNonUserCode]
        internal global::Lanrotor.Common.Math.Ast.term Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }
      }

      /// <summary>
      /// Case 3 of atom: the same single-term shape as LogFunction, with tag 3.
      /// </summary>
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.atom.SinFunctionProxy))]
      [SpecialName]
      [Serializable]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      internal class SinFunction : global::Lanrotor.Common.Math.Ast.atom
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.term item;

        [DebuggerNonUserCode]
        internal SinFunction(global::Lanrotor.Common.Math.Ast.term item)
          : base(3)
        {
          this.item = item;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3, 0)]
        [DebuggerNonUserCode]
        internal global::Lanrotor.Common.Math.Ast.term Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }
      }

      /// <summary>
      /// Case 4 of atom: a single term with tag 4.
      /// </summary>
      [SpecialName]
      [Serializable]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.atom.CosFunctionProxy))]
      internal class CosFunction : global::Lanrotor.Common.Math.Ast.atom
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.term item;

        [DebuggerNonUserCode]
        internal CosFunction(global::Lanrotor.Common.Math.Ast.term item)
          : base(4)
        {
          this.item = item;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4, 0)]
        internal global::Lanrotor.Common.Math.Ast.term Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }
      }

      /// <summary>
      /// Case 5 of atom: a single term with tag 5. It is a different type from the lowercase term
      /// class that it wraps.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.atom.TermProxy))]
      internal class Term : global::Lanrotor.Common.Math.Ast.atom
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.term item;

        [DebuggerNonUserCode]
        internal Term(global::Lanrotor.Common.Math.Ast.term item)
          : base(5)
        {
          this.item = item;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5, 0)]
        internal global::Lanrotor.Common.Math.Ast.term Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }
      }

      /// <summary>
      /// Case 6 of atom: a single term with tag 6, the highest atom number.
      /// </summary>
      [Serializable]
      [SpecialName]
      [DebuggerDisplay("{__DebugDisplay(),nq}")]
      [DebuggerTypeProxy(typeof (global::Lanrotor.Common.Math.Ast.atom.NegateProxy))]
      internal class Negate : global::Lanrotor.Common.Math.Ast.atom
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly global::Lanrotor.Common.Math.Ast.term item;

        [DebuggerNonUserCode]
        internal Negate(global::Lanrotor.Common.Math.Ast.term item)
          : base(6)
        {
          this.item = item;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6, 0)]
        internal global::Lanrotor.Common.Math.Ast.term Item
        {
          [DebuggerNonUserCode] get
          {
            return this.item;
          }
        }
      }

      /// <summary>
      /// Debugger view that shows an Identifier's string as Item.
      /// </summary>
      [SpecialName]
      internal class IdentifierProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.atom.Identifier _obj;

        [DebuggerNonUserCode]
        public IdentifierProxy(global::Lanrotor.Common.Math.Ast.atom.Identifier obj)
        {
          this._obj = obj;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 0, 0)]
        public string Item
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }

      /// <summary>
      /// Debugger view that shows a Float's double as Item.
      /// </summary>
      [SpecialName]
      internal class FloatProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.atom.Float _obj;

        [DebuggerNonUserCode]
        public FloatProxy(global::Lanrotor.Common.Math.Ast.atom.Float obj)
        {
          this._obj = obj;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 1, 0)]
        public double Item
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }

      /// <summary>
      /// Debugger view that shows the term inside a LogFunction.
      /// </summary>
      [SpecialName]
      internal class LogFunctionProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.atom.LogFunction _obj;

        [DebuggerNonUserCode]
        public LogFunctionProxy(global::Lanrotor.Common.Math.Ast.atom.LogFunction obj)
        {
          this._obj = obj;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 2, 0)]
        public global::Lanrotor.Common.Math.Ast.term Item
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }

      /// <summary>
      /// Debugger view that shows the term inside a SinFunction.
      /// </summary>
      [SpecialName]
      internal class SinFunctionProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.atom.SinFunction _obj;

        [DebuggerNonUserCode]
        public SinFunctionProxy(global::Lanrotor.Common.Math.Ast.atom.SinFunction obj)
        {
          this._obj = obj;
        }

        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 3, 0)]
        [DebuggerNonUserCode]
        public global::Lanrotor.Common.Math.Ast.term Item
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }

      /// <summary>
      /// Debugger view that shows the term inside a CosFunction.
      /// </summary>
      [SpecialName]
      internal class CosFunctionProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.atom.CosFunction _obj;

        [DebuggerNonUserCode]
        public CosFunctionProxy(global::Lanrotor.Common.Math.Ast.atom.CosFunction obj)
        {
          this._obj = obj;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 4, 0)]
        public global::Lanrotor.Common.Math.Ast.term Item
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }

      /// <summary>
      /// Debugger view that shows the term inside an atom Term case.
      /// </summary>
      [SpecialName]
      internal class TermProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.atom.Term _obj;

        [DebuggerNonUserCode]
        public TermProxy(global::Lanrotor.Common.Math.Ast.atom.Term obj)
        {
          this._obj = obj;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 5, 0)]
        public global::Lanrotor.Common.Math.Ast.term Item
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }

      /// <summary>
      /// Debugger view that shows the term inside a Negate.
      /// </summary>
      [SpecialName]
      internal class NegateProxy
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal global::Lanrotor.Common.Math.Ast.atom.Negate _obj;

        [DebuggerNonUserCode]
        public NegateProxy(global::Lanrotor.Common.Math.Ast.atom.Negate obj)
        {
          this._obj = obj;
        }

        [DebuggerNonUserCode]
        [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.Field, 6, 0)]
        public global::Lanrotor.Common.Math.Ast.term Item
        {
          [DebuggerNonUserCode] get
          {
            return this._obj.item;
          }
        }
      }
    }
  }
}
