/*
 * Declares fluent builders for dynamic parameters, one untyped and one typed by a reference type
 * T. Each With returns the builder so calls can be chained, and Finish yields the parameter.
 */
namespace Lanrotor.Protocol.Framework.Gadgets.Model
{
    using System;
    using System.Collections.Generic;
    using Lanrotor.Common.Types;
    using Lanrotor.Protocol.Drivers;
    using Lanrotor.Protocol.Framework;

    public interface IDynamicParameterFactory
    {
        IDynamicParameterFactory With(PropertyDataSet property);

        IDynamicParameterFactory With(IEnumerable<PropertyDataSet> properties);

        IDynamicParameterFactory With(bool isDirty, Property flags);

        /// <summary>
        /// The set-value handler receives the parameter being built, a message queue and the
        /// requested Variant.
        /// </summary>
        IDynamicParameterFactory With(Action<DynamicParameter, IMessageQueue, Variant> requestSetValue);

        IDynamicParameterFactory With(CallbackType type, Action<IMessageQueue, Parameter> callback);

        DynamicParameter Finish();
    }

    /// <summary>
    /// Mirrors the untyped builder, but the set-value handler and Finish use
    /// DynamicParameter&lt;T&gt;, and T is limited to classes.
    /// </summary>
    public interface IDynamicParameterFactory<T> where T : class
    {
        IDynamicParameterFactory<T> With(PropertyDataSet property);

        IDynamicParameterFactory<T> With(IEnumerable<PropertyDataSet> properties);

        IDynamicParameterFactory<T> With(bool isDirty, Property flags);

        IDynamicParameterFactory<T> With(Action<DynamicParameter<T>, IMessageQueue, Variant> requestSetValue);

        IDynamicParameterFactory<T> With(CallbackType type, Action<IMessageQueue, Parameter> callback);

        DynamicParameter<T> Finish();
    }
}
