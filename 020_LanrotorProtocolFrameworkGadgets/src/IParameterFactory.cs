/*
 * Declares a fluent builder for a typed parameter: each With returns the builder for chaining, and
 * Finish yields a Parameter whose first and third type arguments are both T.
 */
namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    using System;
    using System.Collections.Generic;
    using Lanrotor.Common.Types;
    using Lanrotor.Protocol.Drivers;
    using Lanrotor.Protocol.Framework;

    public interface IParameterFactory<T>
    {
        IParameterFactory<T> With(PropertyDataSet property);

        IParameterFactory<T> With(IEnumerable<PropertyDataSet> properties);

        IParameterFactory<T> With(bool isDirty, Property flags);

        /// <summary>
        /// Unlike the dynamic builders, this set-value handler gets no reference to the parameter
        /// itself.
        /// </summary>
        IParameterFactory<T> With(Action<IMessageQueue, Variant> requestSetValue);

        IParameterFactory<T> With(CallbackType type, Action<IMessageQueue, Parameter> callback);

        IParameterFactory<T> With(T value);

        IParameterFactory<T> With(IParameterCache parameterCache);

        Parameter<T, EntityAcceptContext, T> Finish();
    }
}
