/*
 * Declares internal contracts for the model. A visitor gives one Visit overload per element type,
 * Function, Matrix, Node, Parameter, Root and Template, with caller state and a result. Sinks
 * receive Glow parameter updates addressed by an int path, and a dispatcher holds them. A
 * registrar creates Invocations from Variant arguments and invokes them, and a three-level enum
 * classifies user notifications.
 */
using System.Windows;
using Ember.Dtd.Glow;
using Lanrotor.Common.Types;

namespace EmberPlusView.Model
{
    internal interface IElementVisitor<TState, TResult>
    {
        TResult Visit(Function element, TState state);
        TResult Visit(Matrix element, TState state);
        TResult Visit(Node element, TState state);
        TResult Visit(Parameter element, TState state);
        TResult Visit(Root element, TState state);
        TResult Visit(Template element, TState state);
    }
    internal interface IParameterUpdateSink
    {
        void NotifyParameter(int[] path, Ember.Dtd.Glow.Parameter glow);
    }

    internal interface IParameterUpdateDispatcher
    {
        /// <summary>
        /// A sink is registered together with a base path but unregistered by the sink instance
        /// alone.
        /// </summary>
        void RegisterSink(int[] basePath, IParameterUpdateSink sink);
        void UnregisterSink(IParameterUpdateSink sink);
    }

    internal interface IFunctionInvocationRegistrar
    {
        Invocation RegisterInvocation(Function function, Variant[] arguments);
        void Invoke(Invocation invocation, Variant[] arguments);
    }

    /// <summary>
    /// Indicates the category of a user notification message.
    /// </summary>
    internal enum UserNotificationKind
    {
        Info,
        Warning,
        Error,
    }
}
