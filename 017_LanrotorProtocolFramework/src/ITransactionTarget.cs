using System;

namespace Lanrotor.Protocol.Framework
{
    /// <summary>
    /// Declares functionality for classes whose instances or derived instances can be part of a properties
    /// or edit transaction.
    /// </summary>
    public interface ITransactionTarget
    {
        /// <summary>
        /// Gets the indicator if within a transaction.
        /// </summary>
        Boolean IsWithinTransaction { get; set; }

        /// <summary>
        /// Commits the current transaction.
        /// </summary>
        void Commit();
    }
}
