/*
 * Abstract base for an enumerable set of signals owned by one matrix. Derived classes supply the
 * signals, their indices and lookup by index. Both enumerators walk Signals, so enumeration order
 * is whatever that property yields.
 */
namespace Lanrotor.Protocol.Framework.Routing
{
    using Lanrotor.Common.Validation;
    using Lanrotor.Protocol.Drivers;
    using System.Collections;
    using System.Collections.Generic;

    internal abstract class SignalCollection<T>
        : IEnumerable<T>
        where T : Signal
    {
        private readonly Matrix _parent;

        public abstract IEnumerable<T> Signals { get; }

        public abstract IEnumerable<int> Indices { get; }

        public abstract T this[int index] { get; }

        protected SignalCollection(Matrix parent)
        {
            Contract.ArgumentNotNull(parent, "parent");

            this._parent = parent;
        }

        /// <summary>
        /// Does nothing by default; derived collections may override it to take on a given set of
        /// indices.
        /// </summary>
        public virtual void AssumeIndices(IEnumerable<int> indices)
        {
        }

        protected Matrix Matrix
        {
            get { return this._parent; }
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return this.Signals.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Signals.GetEnumerator();
        }
    }
}
