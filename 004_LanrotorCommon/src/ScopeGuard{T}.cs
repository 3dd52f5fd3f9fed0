namespace Lanrotor.Common
{
    using System;
    using Lanrotor.Common.Validation;

    /// <summary>
    /// Provides typesafe support for a scope guard.
    /// </summary>
    /// <typeparam name="T">The type of the disposable resource.</typeparam>
    public sealed class ScopeGuard<T> : ScopeGuard where T : IDisposable
    {
        private readonly T _resource;


        /// <summary>
        /// Initializes a new instance of the <see cref="ScopeGuard{T}"/> sealed class.
        /// </summary>
        /// <param name="resource">The resource to dispose on exiting the scope.</param>
        internal ScopeGuard(T resource) : base(() => resource.Dispose())
        {
            _resource = resource;
        }


        /// <summary>
        /// Gets the guarded resource.
        /// </summary>
        public T Resource
        {
            get { return _resource; }
        }
    }
}
