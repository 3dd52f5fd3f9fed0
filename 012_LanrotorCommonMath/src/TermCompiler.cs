/*
 * Turns formula text into a Term by recursive descent. ParseTerm, ParseProduct, ParseExp and
 * ParseAtom each handle one grammar level and call the next tighter one, looping to fold repeated
 * operators into left-nested nodes. All parse methods share one cursor, _position over _text,
 * which Compile resets. Accept and Expect skip white space before matching, so spaces may sit
 * between any tokens. Errors are TermCompileException messages prefixed with the cursor position.
 */
using System.Globalization;

namespace Lanrotor.Common.Math
{
  /// <summary>
  /// Compiles formula text into a Term. The grammar is the one of Ast:
  /// term := term (+|-) product | product; product := product (*|/) exp | exp;
  /// exp := exp ^ atom | atom; atom := number | variable | log(term) | sin(term) | cos(term) |
  /// (term) | -exp. Operators of one level associate to the left, so 2^3^2 is (2^3)^2, while a
  /// leading minus binds looser than ^, so -2^2 is -(2^2). A variable is $ or a name of letters,
  /// digits and underscores starting with a letter or underscore; function names ignore case.
  /// </summary>
  public class TermCompiler
  {
    private string _text;

    private int _position;

    public Term Compile(string formula)
    {
      _text = formula;
      _position = 0;

      // Any text left after the whole formula is an error: "1 2" parses 1, stops at index 2 and
      // throws "Position 2: unexpected '2'."
      var term = ParseTerm();

      SkipWhiteSpace();
      if (_position < _text.Length)
      {
        throw Error($"unexpected '{_text[_position]}'");
      }

      return new Term(term);
    }

    private Ast.term ParseTerm()
    {
      // Each loop pass makes the tree so far the left operand, so 5-3-1 becomes (5-3)-1 = 1.
      var term = Ast.term.NewProductExpression(ParseProduct());

      while (true)
      {
        if (Accept('+'))
        {
          term = Ast.term.NewAddExpression(term, ParseProduct());
        }
        else if (Accept('-'))
        {
          term = Ast.term.NewSubtractExpression(term, ParseProduct());
        }
        else
        {
          return term;
        }
      }
    }

    private Ast.product ParseProduct()
    {
      var product = Ast.product.NewExpExpression(ParseExp());

      while (true)
      {
        if (Accept('*'))
        {
          product = Ast.product.NewMultiplyExpression(product, ParseExp());
        }
        else if (Accept('/'))
        {
          product = Ast.product.NewDivideExpression(product, ParseExp());
        }
        else
        {
          return product;
        }
      }
    }

    private Ast.exp ParseExp()
    {
      var exp = Ast.exp.NewAtomExpression(ParseAtom());

      // The right operand is a single atom, which makes ^ left-associative; 2^-1 still parses
      // because an atom may be a negation.
      while (Accept('^'))
      {
        exp = Ast.exp.NewPowExpression(exp, ParseAtom());
      }

      return exp;
    }

    private Ast.atom ParseAtom()
    {
      SkipWhiteSpace();

      if (_position >= _text.Length)
      {
        throw Error("unexpected end of formula");
      }

      var c = _text[_position];

      if (Accept('('))
      {
        var term = ParseTerm();
        Expect(')');
        return Ast.atom.NewTerm(term);
      }

      if (Accept('-'))
      {
        // The operand is a whole exp, so -2^2 is -(2^2). Binary minus is taken first in ParseTerm,
        // so 1--2 is 1-(-2) = 3.
        return Ast.atom.NewNegate(Ast.term.NewProductExpression(Ast.product.NewExpExpression(ParseExp())));
      }

      if (c == '$')
      {
        _position++;
        return Ast.atom.NewIdentifier("$");
      }

      // A leading dot is allowed, so .5 is a number; a lone . reaches ParseNumber and fails as an
      // invalid number.
      if (char.IsDigit(c) || c == '.')
      {
        return Ast.atom.NewFloat(ParseNumber());
      }

      if (char.IsLetter(c) || c == '_')
      {
        var start = _position;
        while (_position < _text.Length && (char.IsLetterOrDigit(_text[_position]) || _text[_position] == '_'))
        {
          _position++;
        }

        var name = _text.Substring(start, _position - start);

        // Only the function names ignore case: Log( is log, while other names keep their case as
        // variable keys. A function name without ( throws.
        switch (name.ToLowerInvariant())
        {
          case "log":
            return Ast.atom.NewLogFunction(ParseArgument(name));
          case "sin":
            return Ast.atom.NewSinFunction(ParseArgument(name));
          case "cos":
            return Ast.atom.NewCosFunction(ParseArgument(name));
          default:
            return Ast.atom.NewIdentifier(name);
        }
      }

      throw Error($"unexpected '{c}'");
    }

    private Ast.term ParseArgument(string function)
    {
      if (!Accept('('))
      {
        throw Error($"'(' expected after {function}");
      }

      var term = ParseTerm();
      Expect(')');
      return term;
    }

    /// <summary>
    /// Digits with an optional fraction and exponent, e.g. 12, 0.5, .5 or 1e-3.
    /// </summary>
    private double ParseNumber()
    {
      var start = _position;

      SkipDigits();
      if (_position < _text.Length && _text[_position] == '.')
      {
        _position++;
        SkipDigits();
      }

      if (_position < _text.Length && (_text[_position] == 'e' || _text[_position] == 'E'))
      {
        // If e is not followed by digits (after an optional sign), the cursor goes back to it. So
        // in 2e the number is 2, and the e is left for the caller, which then reports it as
        // unexpected.
        var mantissaEnd = _position;
        _position++;
        if (_position < _text.Length && (_text[_position] == '+' || _text[_position] == '-'))
        {
          _position++;
        }

        if (_position < _text.Length && char.IsDigit(_text[_position]))
        {
          SkipDigits();
        }
        else
        {
          _position = mantissaEnd;
        }
      }

      var text = _text.Substring(start, _position - start);
      double value;

      // InvariantCulture makes . the decimal separator whatever the current culture.
      if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
      {
        // Rewinding makes the error report where the number started.
        _position = start;
        throw Error($"invalid number '{text}'");
      }

      return value;
    }

    private void SkipDigits()
    {
      while (_position < _text.Length && char.IsDigit(_text[_position]))
      {
        _position++;
      }
    }

    private void SkipWhiteSpace()
    {
      while (_position < _text.Length && char.IsWhiteSpace(_text[_position]))
      {
        _position++;
      }
    }

    /// <summary>
    /// On a mismatch only white space is consumed, so the caller can try another character at the
    /// same place.
    /// </summary>
    private bool Accept(char c)
    {
      SkipWhiteSpace();

      if (_position < _text.Length && _text[_position] == c)
      {
        _position++;
        return true;
      }

      return false;
    }

    private void Expect(char c)
    {
      if (!Accept(c))
      {
        // For example, "(1" throws "Position 2: ')' expected at end of formula."
        throw Error(_position < _text.Length ? $"'{c}' expected instead of '{_text[_position]}'" : $"'{c}' expected at end of formula");
      }
    }

    private TermCompileException Error(string reason)
    {
      return new TermCompileException($"Position {_position}: {reason}.");
    }
  }
}
