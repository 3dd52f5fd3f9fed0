using System;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Common.Types;
using Lanrotor.Protocol;

namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    /// <summary>
    /// Implements the request set value gadget.
    /// </summary>
    internal abstract class RequestSetValue
    {
        /// <summary>
        /// Invokes the callback.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        /// <param name="queue">
        /// The queue.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public abstract void Invoke(
            IParameter parameter, IMessageQueue queue, Variant value);

        /// <summary>
        /// Binds the specified callback to this request set value object.
        /// </summary>
        /// <param name="callback">
        /// The callback.
        /// </param>
        /// <returns>
        /// The <see cref="RequestSetValue"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="callback"/> is <b>null</b>.
        /// </exception>
        public static RequestSetValue Bind(
            Action<IParameter, IMessageQueue, Variant> callback)
        {
            // No null check is made here; a null callback is only stored by the constructor and
            // fails later, when Invoke runs.
            return new RequestSetValue3(callback);
        }

        /// <summary>
        /// Binds the specified callback to this request set value object.
        /// </summary>
        /// <param name="callback">
        /// The callback.
        /// </param>
        /// <returns>
        /// The <see cref="RequestSetValue"/>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="callback"/> is <b>null</b>.
        /// </exception>
        public static RequestSetValue Bind(
            Action<IMessageQueue, Variant> callback)
        {
            // A null callback is not rejected here; it is stored as given and fails only when
            // Invoke is called.
            return new RequestSetValue2(callback);
        }

        /// <summary>
        /// Implements <see cref="RequestSetValue"/> with the
        /// 2 parameters callback.
        /// </summary>
        private sealed class RequestSetValue2 : RequestSetValue
        {
            #region Fields

            /// <summary>
            /// The callback.
            /// </summary>
            private readonly Action<IMessageQueue, Variant> _callback;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the
            /// <see cref="RequestSetValue2"/> class.
            /// </summary>
            /// <param name="callback">
            /// The callback.
            /// </param>
            public RequestSetValue2(
                Action<IMessageQueue, Variant> callback)
            {
                // Stored without validation, so a null callback surfaces as an exception from
                // Invoke rather than from Bind.
                _callback = callback;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Invokes the callback.
            /// </summary>
            /// <param name="parameter">
            /// The parameter.
            /// </param>
            /// <param name="queue">
            /// The queue.
            /// </param>
            /// <param name="value">
            /// The value.
            /// </param>
            public override void Invoke(
                IParameter parameter, IMessageQueue queue, Variant value)
            {
                // The parameter argument is dropped; this variant serves callbacks that only need
                // the queue and the value.
                _callback(queue, value);
            }

            #endregion
        }

        /// <summary>
        /// Implements <see cref="RequestSetValue"/> with the
        /// 3 parameters callback.
        /// </summary>
        private sealed class RequestSetValue3 : RequestSetValue
        {
            #region Fields

            /// <summary>
            /// The callback.
            /// </summary>
            private readonly Action<IParameter, IMessageQueue, Variant>
                _callback;

            #endregion

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the
            /// <see cref="RequestSetValue3"/> class.
            /// </summary>
            /// <param name="callback">
            /// The callback.
            /// </param>
            public RequestSetValue3(
                Action<IParameter, IMessageQueue, Variant> callback)
            {
                // Stored without validation, like the two-argument variant.
                _callback = callback;
            }

            #endregion

            #region Methods

            /// <summary>
            /// Invokes the callback.
            /// </summary>
            /// <param name="parameter">
            /// The parameter.
            /// </param>
            /// <param name="queue">
            /// The queue.
            /// </param>
            /// <param name="value">
            /// The value.
            /// </param>
            public override void Invoke(
                IParameter parameter, IMessageQueue queue, Variant value)
            {
                // All three arguments pass through unchanged, in the same order Invoke received
                // them.
                _callback(parameter, queue, value);
            }

            #endregion
        }
    }
}
