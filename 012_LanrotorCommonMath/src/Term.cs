/*
 * Computes the value of a parsed formula by recursion over its tree. Each of the four Evaluate
 * overloads handles one grammar level (term, product, exp, atom): it matches the node's case and
 * evaluates the children first, so values rise from the numbers and variables at the leaves. The
 * scope dictionary is read only at variable leaves.
 */
using System.Collections.Generic;

namespace Lanrotor.Common.Math
{
  /// <summary>
  /// A compiled formula. Execute evaluates it with the variable values it is given; log is the
  /// natural logarithm, sin and cos take radians, and ^ is the power.
  /// </summary>
  public sealed class Term
  {
    private readonly Ast.term _term;

    /// <summary>
    /// Internal, so only code in this assembly can build a Term from a tree.
    /// </summary>
    internal Term(Ast.term term)
    {
      _term = term;
    }

    /// <summary>
    /// A variable the formula names but the scope lacks raises KeyNotFoundException.
    /// </summary>
    public double Execute(Dictionary<string, double> scope)
    {
      return Evaluate(_term, scope);
    }

    private static double Evaluate(Ast.term term, Dictionary<string, double> scope)
    {
      switch (term)
      {
        case Ast.term.AddExpression add:
          return Evaluate(add.item1, scope) + Evaluate(add.item2, scope);
        case Ast.term.SubtractExpression subtract:
          return Evaluate(subtract.item1, scope) - Evaluate(subtract.item2, scope);
        // The cast assumes ProductExpression is the one remaining case of term.
        default:
          return Evaluate(((Ast.term.ProductExpression)term).item, scope);
      }
    }

    private static double Evaluate(Ast.product product, Dictionary<string, double> scope)
    {
      switch (product)
      {
        case Ast.product.MultiplyExpression multiply:
          return Evaluate(multiply.item1, scope) * Evaluate(multiply.item2, scope);
        case Ast.product.DivideExpression divide:
          // Double division: 1/0 gives positive infinity and 0/0 gives NaN, not an exception.
          return Evaluate(divide.item1, scope) / Evaluate(divide.item2, scope);
        default:
          return Evaluate(((Ast.product.ExpExpression)product).item, scope);
      }
    }

    private static double Evaluate(Ast.exp exp, Dictionary<string, double> scope)
    {
      switch (exp)
      {
        case Ast.exp.PowExpression pow:
          // The left operand is the tree built so far, so 2^3^2 evaluates as Pow(Pow(2,3),2) = 64.
          return System.Math.Pow(Evaluate(pow.item1, scope), Evaluate(pow.item2, scope));
        default:
          return Evaluate(((Ast.exp.AtomExpression)exp).item, scope);
      }
    }

    private static double Evaluate(Ast.atom atom, Dictionary<string, double> scope)
    {
      switch (atom)
      {
        case Ast.atom.Identifier identifier:
          // Identifiers, $ included, are looked up by their exact text; a missing key throws
          // KeyNotFoundException.
          return scope[identifier.item];
        case Ast.atom.Float number:
          return number.item;
        case Ast.atom.LogFunction log:
          // Math.Log of zero gives negative infinity, and of a negative value NaN, with no
          // exception.
          return System.Math.Log(Evaluate(log.item, scope));
        case Ast.atom.SinFunction sin:
          return System.Math.Sin(Evaluate(sin.item, scope));
        case Ast.atom.CosFunction cos:
          return System.Math.Cos(Evaluate(cos.item, scope));
        case Ast.atom.Term bracketed:
          return Evaluate(bracketed.item, scope);
        default:
          // Negate holds a whole term, so -2^2 evaluates 2^2 first and returns -4.
          return -Evaluate(((Ast.atom.Negate)atom).item, scope);
      }
    }
  }
}
