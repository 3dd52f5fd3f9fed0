using Lanrotor.Common.Validation;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Lanrotor.Common.Gui.Wpf
{
    /// <summary>
    /// This type ticks on a DispatchTimer but lifetime synchronizes the tick register with the host.
    /// <para>
    /// The timer will unsubscribe its tick callback on the host's Unloaded event and resubscribe it on the host's Loaded event. 
    /// At host unload, the timer is stopped.  At host re-load, the timer enabled state is restored.
    /// </para>
    /// </summary>
    public class DispatcherTimerTick
    {
        private DispatcherTimer _timer;
        private bool? _wasEnabledOnUnload;

        /// <summary>
        /// Subscribes to the host's Loaded and Unloaded before the timer exists. Throws unless host
        /// is a FrameworkElement or FrameworkContentElement, the only hosts that raise those events
        /// here.
        /// </summary>
        public DispatcherTimerTick(DependencyObject host, TimeSpan interval, EventHandler callback, DispatcherPriority priority, bool isEnabled)
        {
            Contract.ArgumentNotNull(host, nameof(host));
            Contract.ArgumentNotNull(callback, nameof(callback));
            Contract.Argument(host is FrameworkElement || host is FrameworkContentElement, nameof(host));

            Host = host;
            Callback = callback;

            var hostElement = Host as FrameworkElement;
            if (hostElement != null)
            {
                hostElement.Unloaded += Element_Unloaded;
                hostElement.Loaded += Element_Loaded;
            }
            else
            {
                var hostElement2 = Host as FrameworkContentElement;
                if (hostElement2 != null)
                {
                    hostElement2.Unloaded += Element_Unloaded;
                    hostElement2.Loaded += Element_Loaded;
                }
            }

            // The timer is created with the callback already attached, so the first Loaded finds
            // _wasEnabledOnUnload null and adds nothing. That keeps the callback from being
            // attached twice.
            _timer = new DispatcherTimer(interval, priority, callback, host.Dispatcher)
            {
                IsEnabled = isEnabled
            };
        }
        public DispatcherTimerTick(DependencyObject host, TimeSpan interval, EventHandler callback, DispatcherPriority priority)
            : this(host, interval, callback, priority, true)
        {
        }
        public DispatcherTimerTick(DependencyObject host, TimeSpan interval, EventHandler callback)
            : this(host, interval, callback, DispatcherPriority.Background, true)
        {
        }

        public DependencyObject Host { get; }
        public EventHandler Callback { get; }
        public bool IsEnabled
        {
            get
            {
                return _timer.IsEnabled;
            }

            set
            {
                _timer.IsEnabled = value;
            }
        }
        public object Tag
        {
            get
            {
                return _timer.Tag;
            }

            set
            {
                _timer.Tag = value;
            }
        }

        public void Start()
        {
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        /// <summary>
        /// Runs action once, after delay, on the given dispatcher. The action travels in the
        /// timer's Tag, so the static tick handler needs no closure.
        /// </summary>
        public static void DelayedExecute(Dispatcher dispatcher, TimeSpan delay, Action action)
        {
            var delayedExecuteTimer = new DispatcherTimer(delay, DispatcherPriority.Normal, DelayedExecuteTimer_Tick, dispatcher)
            {
                Tag = action
            };
            delayedExecuteTimer.Start();
        }

        private void Element_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a Loaded that follows an Unloaded reattaches the callback and restores the
            // enabled state. Any other Loaded leaves the timer as it is.
            if (_wasEnabledOnUnload.HasValue)
            {
                _timer.Tick += Callback;
                IsEnabled = _wasEnabledOnUnload.Value;
            }
            // Reset so that a repeated Loaded cannot attach the callback a second time.
            _wasEnabledOnUnload = null;
        }

        private void Element_Unloaded(object sender, RoutedEventArgs e)
        {
            // Remember the state before stopping. Stop sets IsEnabled to false, so reading it
            // afterwards would always restore a disabled timer.
            _wasEnabledOnUnload = IsEnabled;
            _timer.Stop();
            _timer.Tick -= Callback;
        }

        private static void DelayedExecuteTimer_Tick(object sender, EventArgs e)
        {
            var timer = (DispatcherTimer)sender;
            var action = (Action)timer.Tag;
            // The timer is stopped and unhooked before the action runs, so an action that opens a
            // nested frame or throws cannot be run again by a later tick. This makes it a one-shot
            // timer.
            timer.Stop();
            timer.Tick -= DelayedExecuteTimer_Tick;
            action();
        }
    }
}
