namespace Ember.Dtd.Glow
{
    /// <summary>
    /// Visits the concrete GLOW element types; the element's Accept method picks the overload.
    /// </summary>
    public interface IElementVisitor<TState, TResult>
    {
        TResult Visit(ElementCollection element, TState state);

        TResult Visit(InvocationResult element, TState state);

        TResult Visit(StreamCollection element, TState state);

        TResult Visit(Node element, TState state);

        TResult Visit(Parameter element, TState state);

        TResult Visit(Function element, TState state);

        TResult Visit(Matrix element, TState state);

        TResult Visit(Template element, TState state);

        TResult Visit(Command element, TState state);
    }
}
