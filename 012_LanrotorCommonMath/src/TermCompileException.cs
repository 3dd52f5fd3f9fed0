using System;

namespace Lanrotor.Common.Math
{
  /// <summary>
  /// Raised by TermCompiler when a formula text does not follow the grammar.
  /// </summary>
  [Serializable]
  public class TermCompileException : Exception
  {
    public TermCompileException(string message)
      : base(message)
    {
    }
  }
}
