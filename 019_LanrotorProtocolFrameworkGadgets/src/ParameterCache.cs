/*
 * Coalesces parameter set requests so that only the latest value for each parameter is delivered,
 * after a delay. Each request goes through GetOrAdd to a per-parameter Binding, which overwrites
 * any pending queue, value and callback. The agent timer's Timer_Tick then lets every binding fire
 * once its transfer delay has expired. A binding that fired is marked orphaned and is dropped on a
 * later quiet tick unless a new request revives it first. Delay and restart settings are copied
 * into a binding only when it is created.
 */
using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanrotor.Protocol.Framework.Gadgets
{
    public sealed class ParameterCache : IParameterCache, IDisposable
    {
        #region Constants...

        /// <summary>
        /// Lower bound enforced by the TransferDelay setter; smaller values are raised to 5 ms.
        /// </summary>
        private static readonly TimeSpan MinimumTransferDelay = TimeSpan.FromMilliseconds(5d);
        /// <summary>
        /// Upper bound for the timer period, and also the initial transfer delay.
        /// </summary>
        private static readonly TimeSpan MaximumTimerInterval = TimeSpan.FromMilliseconds(50d);

        #endregion

        #region Sub-Types...

        /// <summary>
        /// Holds the newest pending request for one parameter; later requests overwrite it rather
        /// than queueing behind it.
        /// </summary>
        private sealed class Binding
        {
            #region State...

            private readonly IParameter _parameter;

            private IMessageQueue _queue;
            /// <summary>
            /// Start of the delay window; set at construction and moved forward only when
            /// ResetTimerOnUpdate is true.
            /// </summary>
            private DateTime _enqueueTime;
            private Variant _value;

            private Action<IMessageQueue, Variant> _callback;
            /// <summary>
            /// True once the callback has run, until the next Update; only orphaned bindings are
            /// removed by Timer_Tick.
            /// </summary>
            private bool _orphaned;

            #endregion

            #region Constructors...

            public Binding(IParameter parameter)
            {
                _orphaned = false;
                _parameter = parameter;
                _enqueueTime = DateTime.UtcNow;
            }

            #endregion

            #region Properties...

            /// <summary>
            /// Both settings are copied from the cache in GetOrAdd when the binding is created, so
            /// later changes on the cache do not reach existing bindings.
            /// </summary>
            public TimeSpan TransferDelay { get; internal set; }
            public bool ResetTimerOnUpdate { get; internal set; }

            public IParameter Parameter
            {
                get { return _parameter; }
            }
            public bool IsOrphaned
            {
                get
                {
                    return _orphaned;
                }
            }

            #endregion

            #region Methods...

            /// <summary>
            /// Fires at most once per Update: after the callback runs the binding is orphaned and
            /// returns false on later ticks until it is updated again.
            /// </summary>
            public bool TryInvoke(DateTime now)
            {
                if (_orphaned == false)
                {
                    if (_enqueueTime.Expired(now, TransferDelay))
                    {
                        _callback(_queue, _value);

                        _orphaned = true;

                        return true;
                    }
                }
                return false;
            }
            public void Update<TParameter>(TParameter parameter, IMessageQueue queue, Variant value, Action<TParameter, IMessageQueue, Variant> callback)
                where TParameter : IParameter
            {
                _queue = queue;
                _value = value;
                // The closure captures the typed parameter and callback so the binding can keep
                // them behind one non-generic delegate.
                _callback =
                    delegate (IMessageQueue queue_, Variant value_)
                    {
                        callback(parameter, queue_, value_);
                    };
                // Clearing the flag revives a binding that already fired, so it fires again and is
                // not removed.
                _orphaned = false;

                UpdateTimer();
            }            
            public void Update<TParameter, TContext>(TParameter parameter, IMessageQueue queue, Variant value, TContext context, Action<TParameter, IMessageQueue, Variant, TContext> callback)
                where TParameter : IParameter
            {
                _queue = queue;
                _value = value;
                _callback =
                    delegate (IMessageQueue queue_, Variant value_)
                    {
                        callback(parameter, queue_, value_, context);
                    };
                _orphaned = false;

                UpdateTimer();
            }            
            private void UpdateTimer()
            {
                // Without reset the window keeps its first start time, so updates do not postpone
                // delivery. With reset each update restarts the full delay, so a steady stream of
                // updates keeps pushing delivery back.
                if (ResetTimerOnUpdate)
                    _enqueueTime = DateTime.UtcNow;
            }

            #endregion
        }

        #endregion

        #region State...

        private readonly IAgent _dispatcher;
        private readonly Dictionary<IParameter, Binding> _bindings = new Dictionary<IParameter, Binding>();
        private TimeSpan _transferDelay = MaximumTimerInterval;

        private readonly AgentTimer _timer;

        private bool _restartTimerOnUpdate;

        private bool _disposed;

        #endregion

        #region Constructors..

        public ParameterCache(Agent dispatcher)
        {
            Contract.ArgumentNotNull(dispatcher, "dispatcher");

            _dispatcher = dispatcher;

            // Timer_Tick is driven by this timer, which is bound to the same dispatcher as the
            // requests.
            _timer = new AgentTimer(dispatcher, "ParameterCache.Timer", TimeSpan.FromSeconds(1d), TimeSpan.FromMilliseconds(50d), Timer_Tick);
        }
        private void Dispose(bool disposing)
        {
            if (_disposed == false)
            {
                // The flag turns repeated Dispose calls into no-ops; clearing the bindings drops
                // pending requests, so their callbacks never run.
                _disposed = true;
                _timer.Dispose();
                _bindings.Clear();
            }
        }

        #endregion

        #region Properties...

        IAgent IParameterCache.Dispatcher
        {
            get
            {
                return _dispatcher;
            }
        }
        /// <summary>
        /// Routes to the public property so that clamping and timer adjustment apply through the
        /// interface too.
        /// </summary>
        TimeSpan IParameterCache.TransferDelay
        {
            get
            {
                return TransferDelay;
            }
            set
            {
                TransferDelay = value;
            }
        }
        /// <summary>
        /// Affects only bindings created after the change, because GetOrAdd copies the value.
        /// </summary>
        bool IParameterCache.RestartTransferTimerOnUpdate
        {
            get
            {
                return _restartTimerOnUpdate;
            }
            set
            {
                _restartTimerOnUpdate = value;
            }
        }

        public TimeSpan TransferDelay
        {
            get
            {
                return _transferDelay;
            }
            set
            {
                if (value < MinimumTransferDelay)
                {
                    _transferDelay = MinimumTransferDelay;
                }
                else
                {
                    _transferDelay = value;
                }

                // Starting from a 50 ms period, setting 20 ms gives a 10 ms period, and 2 ms is
                // raised to 5 ms with a 2.5 ms period; setting 80 ms restores 50 ms. A delay
                // between the current period and 50 ms leaves the period unchanged, so 30 ms after
                // 20 ms keeps 10 ms.
                if (_transferDelay < _timer.Period)
                {
                  _timer.Change(_timer.DueTime, TimeSpan.FromMilliseconds(_transferDelay.TotalMilliseconds / 2d));
                }
                else if (_transferDelay >= MaximumTimerInterval)
                {
                  _timer.Change(_timer.DueTime, MaximumTimerInterval);
                }
            }
        }        

        #endregion

        #region Methods...

        private Binding GetOrAdd(IParameter parameter)
        {
            Binding binding = null;
            // A new binding takes the current delay and restart settings; an existing one keeps
            // its own.
            if(_bindings.TryGetValue(parameter, out binding) == false)
            {
                binding = 
                    new Binding(parameter)
                    {
                        ResetTimerOnUpdate = _restartTimerOnUpdate,
                        TransferDelay = _transferDelay
                    };
                _bindings[parameter] = binding;
            }

            return binding;
        }
        void IParameterCache.RequestSetParameter<TParameter>(TParameter parameter, IMessageQueue queue, Variant value, Action<TParameter, IMessageQueue, Variant> callback)
        {
            // The dictionary and bindings have no locking, so requests must come from the
            // dispatcher's thread; a call from elsewhere throws InvalidOperationException.
            Contract.IsFalse<InvalidOperationException>(_dispatcher.IsInvokeRequired, () => new InvalidOperationException("RequestSetParameter must not be called from another thread."));
            GetOrAdd(parameter).Update(parameter, queue, value, callback);
        }
        void IParameterCache.RequestSetParameter<TParameter, TContext>(TParameter parameter, IMessageQueue queue, Variant value, TContext context, Action<TParameter, IMessageQueue, Variant, TContext> callback)
        {
            Contract.ArgumentNotNull(parameter, "parameter");
            Contract.ArgumentNotNull(queue, "queue");
            Contract.ArgumentNotNull(value, "value");

            Contract.IsFalse<InvalidOperationException>(_dispatcher.IsInvokeRequired, () => new InvalidOperationException("RequestSetParameter must not be called from another thread."));
            GetOrAdd(parameter).Update(parameter, queue, value, context, callback);
        }

        private void Timer_Tick(DateTime now)
        {
            int invokes = 0;
            // Every binding is checked against the same tick time, and each one that is due runs
            // its callback during this loop.
            foreach(Binding binding in _bindings.Values)
            {
                if (binding.TryInvoke(now))
                    invokes++;
            }

            // Cleanup runs only on ticks where nothing fired and bindings exist, so a busy cache
            // keeps its orphans until a quiet tick.
            if(invokes == 0 && _bindings.Count > 0)
            {
                // Orphans are copied to an array first, because removing entries while enumerating
                // Values would break the enumeration.
                Binding[] orphans = _bindings.Values.Where(binding => binding.IsOrphaned).ToArray(); 
                foreach(Binding orphan in orphans)
                {
                    _bindings.Remove(orphan.Parameter);
                }
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
