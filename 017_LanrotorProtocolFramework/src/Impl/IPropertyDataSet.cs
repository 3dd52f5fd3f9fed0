using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Impl
{
    /// <summary>
    /// Declares functionality to interact with any <see cref="PropertyDataSet"/> implementation of this
    /// framework.
    /// </summary>
    internal interface IPropertyDataSet
    {
        /// <summary>
        /// Accepts an instance of <see cref="IPropertyDataSetVisitor{TState,TResult}"/>.
        /// </summary>
        /// <typeparam name="TState">Type of the state that can optionally be passed in.</typeparam>
        /// <typeparam name="TResult">Type of the result that can optionally be returned.</typeparam>
        /// <param name="visitor">A reference of an instance that implements the interface.</param>
        /// <param name="property">Reference to the <see cref="Property"/> that encapsulates the data.</param>
        /// <param name="state">Visitor state.</param>
        TResult Accept<TState, TResult>(IPropertyDataSetVisitor<TState, TResult> visitor, Property property, TState state);

        /// <summary>
        /// Allows the implementor to visit an <see cref="IEntityPropertyVisitor"/>.
        /// </summary>
        /// <param name="visitor">A reference of an instance that implements the interface.</param>
        /// <param name="property">Reference to the <see cref="Property"/> that encapsulates the data.</param>
        void Visit(IEntityPropertyVisitor visitor, Property property);

        /// <summary>
        /// Checks if this instance is equal to the specified instance of type <see cref="PropertyDataSet"/>.
        /// </summary>
        /// <param name="property">Reference to the <see cref="Property"/> to check for equality.</param>
        /// <param name="other">The instance to compare to.</param>
        /// <returns>True if the instance is equal to the specified one; false otherwise.</returns>
        bool Equals(Property property, PropertyDataSet other);
    }
}
