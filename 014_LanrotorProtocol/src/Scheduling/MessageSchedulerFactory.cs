namespace Lanrotor.Protocol.Scheduling
{
    using Lanrotor.Common.Io;
    using Lanrotor.Common.Threading;
    using Lanrotor.Common.Validation;
    using System;
    using System.Reflection;

    /// <summary>
    /// Factory to create instances of <see cref="IMessageScheduler"/> types.
    /// </summary>
    public static class MessageSchedulerFactory
    {
        /// <summary>
        /// Creates the specified scheduler instance type.
        /// </summary>
        /// <typeparam name="TSchedulerType">The type of the scheduler instance.</typeparam>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <param name="stream">The output stream.</param>
        /// <returns>An <see cref="IMessageScheduler" /> instance.</returns>
        /// <exception cref="System.InvalidOperationException">A valid constructor for the type could not be found.</exception>
        public static IMessageScheduler Create<TSchedulerType>(Agent dispatcher, IStreamWriter stream)
            where TSchedulerType : IMessageScheduler
        {
            // Both arguments are checked before reflection, so a null fails here rather than
            // inside the scheduler constructor.
            Contract.ArgumentNotNull(dispatcher, nameof(dispatcher));
            Contract.ArgumentNotNull(stream, nameof(stream));

            Type[] contract = new Type[] { typeof(Agent), typeof(IStreamWriter) };

            Type type = typeof(TSchedulerType);

            // Non-public constructors are searched too, because the shown schedulers declare their
            // constructors internal.
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, contract, null);

            if (ctor != null)
            {
                // Any exception thrown by the constructor reaches us wrapped by reflection; it is
                // rewrapped so callers only see InvalidOperationException.
                try
                {
                    // A type that builds but does not implement the interface yields null here
                    // rather than an exception.
                    return ctor.Invoke(new object[] { dispatcher, stream }) as IMessageScheduler;
                }
                catch (Exception error)
                {
                    throw new InvalidOperationException("CommandSchedulerFactory::Invoke failed", error);
                }
            }

            throw new InvalidOperationException($"A valid constructor for type {type.Name} could not be found");
        }

        /// <summary>
        /// Creates the specified scheduler instance type.
        /// </summary>
        /// <typeparam name="TSchedulerType">The type of the scheduler instance.</typeparam>
        /// <typeparam name="T">The type of the state value that will be passed to the scheduler constructor.</typeparam>
        /// <param name="dispatcher">The dispatcher.</param>
        /// <param name="stream">The output stream.</param>
        /// <param name="state">The optional scheduler state.</param>
        /// <returns>An <see cref="IMessageScheduler" /> instance.</returns>
        /// <exception cref="System.InvalidOperationException">A valid constructor for the type could not be found.</exception>
        public static IMessageScheduler Create<TSchedulerType, T>(Agent dispatcher, IStreamWriter stream, T state)
            where TSchedulerType : IMessageScheduler
        {
            Contract.ArgumentNotNull(dispatcher, nameof(dispatcher));
            Contract.ArgumentNotNull(stream, nameof(stream));

            // The third parameter must match typeof(T) exactly; a constructor taking a base type
            // of T is not found.
            Type[] contract = new Type[] { typeof(Agent), typeof(IStreamWriter), typeof(T) };

            Type type = typeof(TSchedulerType);

            const BindingFlags CtorBindingFlags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

            ConstructorInfo ctor = type.GetConstructor(CtorBindingFlags, null, contract, null);

            if (ctor != null)
            {
                try
                {
                    // A null state is passed through unchanged; the factory never checks it.
                    return ctor.Invoke(new object[] { dispatcher, stream, state }) as IMessageScheduler;
                }
                catch (Exception error)
                {
                    throw new InvalidOperationException("CommandSchedulerFactory::Invoke failed", error);
                }
            }

            // Without a matching three-argument constructor, the state is dropped and the
            // two-argument constructor is tried instead, which throws if that one is missing too.
            return Create<TSchedulerType>(dispatcher, stream);
        }
    }
}
