using System;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Lanrotor.Common.Extensions
{
    public static class EventHandlerExtension
    {
        /// <summary>
        /// Invokes the handler when it has subscribers.
        /// </summary>
        public static void Raise<T>(this EventHandler<T> handler, object sender, T e)
        {
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// Invokes the handler when it has subscribers; the event args are only created then.
        /// </summary>
        public static void Raise<T>(this EventHandler<T> handler, object sender, Func<T> e)
        {
            if (handler != null)
                handler(sender, e());
        }

        /// <summary>
        /// Returns a handler that calls this one with the given queue as sender.
        /// </summary>
        public static EventHandler<T> With<T, TQueue>(this EventHandler<T> handler, TQueue queue)
        {
            return (sender, e) => handler(queue, e);
        }

        /// <summary>
        /// Returns a handler that holds the target of this one weakly: once the target is
        /// collected, calls do nothing. Static handlers and lambda closures, which only the
        /// handler references, are returned as they are.
        /// </summary>
        public static EventHandler<T> MakeWeak<T>(this EventHandler<T> handler)
        {
            if (handler.Target == null || handler.Target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
                return handler;

            return new WeakHandler<T>(handler).Invoke;
        }

        private sealed class WeakHandler<T>
        {
            private readonly WeakReference _target;
            private readonly MethodInfo _method;

            public WeakHandler(EventHandler<T> handler)
            {
                _target = new WeakReference(handler.Target);
                _method = handler.Method;
            }

            public void Invoke(object sender, T e)
            {
                var target = _target.Target;
                if (target != null)
                    _method.Invoke(target, new object[] { sender, e });
            }
        }
    }
}
