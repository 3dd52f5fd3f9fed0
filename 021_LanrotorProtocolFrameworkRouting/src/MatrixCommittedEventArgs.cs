using System;

namespace Lanrotor.Protocol.Framework.Routing
{
  /// <summary>
  /// The event arguments for the event that is thrown when a matrix was committed internally.
  /// </summary>
  public sealed class MatrixCommittedEventArgs : EventArgs
  {
    /// <summary>
    /// Gets the committed matrix object.
    /// </summary>
    public Matrix Matrix { get; }

    /// <summary>
    /// Internal, so only this assembly raises commit events.
    /// </summary>
    internal MatrixCommittedEventArgs(Matrix matrix)
    {
      // The matrix is stored as it is; null is not checked here.
      Matrix = matrix;
    }
  }
}
