using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Drivers.Extensions;

namespace Lanrotor.Protocol.Framework.Gadgets
{
    /// <summary>
    /// Defines a parameter cache.
    /// </summary>
    public interface IParameterCache : IDisposable
    {
        /// <summary>
        /// Gets the dispatcher owned by this cache.
        /// </summary>
        IAgent Dispatcher { get; }

        /// <summary>
        /// Gets or sets the transfer delay in which the cache status request should be sent.
        /// </summary>
        TimeSpan TransferDelay { get; set; }

        /// <summary>
        /// Gets or sets the value indicating whether the transfer timer should be restarted on an update.
        /// </summary>
        bool RestartTransferTimerOnUpdate { get; set; }

        /// <summary>
        /// Requests to set a parameter value.
        /// </summary>
        /// <typeparam name="TParameter">The parameter type.</typeparam>
        /// <param name="parameter">Specifies the parameter.</param>
        /// <param name="queue">Specifies the message queue.</param>
        /// <param name="value">Specifies the parameter value.</param>
        /// <param name="callback">Specifies the result callback.</param>
        void RequestSetParameter<TParameter>(TParameter parameter, IMessageQueue queue, Variant value, Action<TParameter, IMessageQueue, Variant> callback)
            where TParameter : class, IParameter;

        /// <summary>
        /// Requests to set a parameter value.
        /// </summary>
        /// <typeparam name="TContext">The context associated with the parameter.</typeparam>
        /// <typeparam name="TParameter">The parameter type.</typeparam>
        /// <param name="parameter">Specifies the parameter.</param>
        /// <param name="queue">Specifies the message queue.</param>
        /// <param name="value">Specifies the parameter value.</param>
        /// <param name="context">Specifies the context associated with the parameter.</param>
        /// <param name="callback">Specifies the result callback.</param>
        void RequestSetParameter<TParameter, TContext>(TParameter parameter, IMessageQueue queue, Variant value, TContext context, Action<TParameter, IMessageQueue, Variant, TContext> callback)
            where TParameter : class, IParameter;
    }
}
