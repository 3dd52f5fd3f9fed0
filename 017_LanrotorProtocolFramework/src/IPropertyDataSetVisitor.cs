using Lanrotor.Protocol.Drivers;
using System;
using System.Collections.Generic;

namespace Lanrotor.Protocol.Framework
{
    /// <summary>
    /// <para>Declares the visitor pattern generically for all supported collection types of a <see cref="PropertyDataSet"/>.</para>
    /// <para>For further information on the visitor pattern see
    /// <a href="http://www.dofactory.com/net/visitor-design-pattern">Visitor design pattern</a>.</para>
    /// <para>The design pattern is used to remove the run-time type checks done in <see cref="PropertyDataSet.Equals(object)"/>
    /// and to prevent duplication of the type checks.</para>
    /// </summary>
    /// <typeparam name="TState">The type of the state to pass in to the visiting methods.</typeparam>
    /// <typeparam name="TResult">The type of the result returned by the visiting methods.</typeparam>
    public interface IPropertyDataSetVisitor<in TState, out TResult>
    {
        /// <summary>
        /// Visits a <see cref="PropertyDataSet"/> containing a single boolean value.
        /// </summary>
        /// <param name="property">Reference to the <see cref="Property"/> that encapsulates the data.</param>
        /// <param name="value">The boolean value.</param>
        /// <param name="state">Visitor state.</param>
        /// <returns>The result of the visit operation.</returns>
        TResult Visit(Property property, bool value, TState state);

        /// <summary>
        /// Visits a <see cref="PropertyDataSet"/> containing a single 32-bit integer value.
        /// </summary>
        /// <param name="property">Reference to the <see cref="Property"/> that encapsulates the data.</param>
        /// <param name="value">The 32-bit integer value.</param>
        /// <param name="state">Visitor state.</param>
        /// <returns>The result of the visit operation.</returns>
        TResult Visit(Property property, int value, TState state);

        /// <summary>
        /// Visits a <see cref="PropertyDataSet"/> containing a single 64-bit integer value.
        /// </summary>
        /// <param name="property">Reference to the <see cref="Property"/> that encapsulates the data.</param>
        /// <param name="value">The 64-bit integer value.</param>
        /// <param name="state">Visitor state.</param>
        /// <returns>The result of the visit operation.</returns>
        TResult Visit(Property property, long value, TState state);

        /// <summary>
        /// Visits a <see cref="PropertyDataSet"/> containing a single 32-bit floating point value.
        /// </summary>
        /// <param name="property">Reference to the <see cref="Property"/> that encapsulates the data.</param>
        /// <param name="value">The 32-bit floating point value.</param>
        /// <param name="state">Visitor state.</param>
        /// <returns>The result of the visit operation.</returns>
        TResult Visit(Property property, float value, TState state);

        /// <summary>
        /// Visits a <see cref="PropertyDataSet"/> containing a single 64-bit floating point value.
        /// </summary>
        /// <param name="property">Reference to the <see cref="Property"/> that encapsulates the data.</param>
        /// <param name="value">The 64-bit floating point value.</param>
        /// <param name="state">Visitor state.</param>
        /// <returns>The result of the visit operation.</returns>
        TResult Visit(Property property, double value, TState state);

        /// <summary>
        /// Visits a <see cref="PropertyDataSet"/> containing a single string value.
        /// </summary>
        /// <param name="property">Reference to the <see cref="Property"/> that encapsulates the data.</param>
        /// <param name="value">The string value.</param>
        /// <param name="state">Visitor state.</param>
        /// <returns>The result of the visit operation.</returns>
        TResult Visit(Property property, string value, TState state);

        /// <summary>
        /// Visits a <see cref="PropertyDataSet"/> containing an array of <see cref="byte"/> values.
        /// </summary>
        /// <param name="property">Reference to the <see cref="Property"/> that encapsulates the data.</param>
        /// <param name="value">Array of <see cref="byte"/> values.</param>
        /// <param name="state">Visitor state.</param>
        /// <returns>The result of the visit operation.</returns>
        TResult Visit(Property property, byte[] value, TState state);

        /// <summary>
        /// Visits a <see cref="PropertyDataSet"/> containing sequence of <see cref="byte"/> values.
        /// </summary>
        /// <param name="property">Reference to the <see cref="Property"/> that encapsulates the data.</param>
        /// <param name="value">Sequence of <see cref="byte"/> values.</param>
        /// <param name="state">Visitor state.</param>
        /// <returns>The result of the visit operation.</returns>
        TResult Visit(Property property, IEnumerable<byte> value, TState state);

        /// <summary>
        /// Visits a <see cref="PropertyDataSet"/> containing sequence of <see cref="string"/> values.
        /// </summary>
        /// <param name="property">Reference to the <see cref="Property"/> that encapsulates the data.</param>
        /// <param name="value">Sequence of <see cref="string"/> values.</param>
        /// <param name="state">Visitor state.</param>
        /// <returns>The result of the visit operation.</returns>
        TResult Visit(Property property, IEnumerable<string> value, TState state);

        /// <summary>
        /// Visits a <see cref="PropertyDataSet"/> containing sequence of <see cref="Tuple{Int32,String}"/> values.
        /// </summary>
        /// <param name="property">Reference to the <see cref="Property"/> that encapsulates the data.</param>
        /// <param name="value">Sequence of tuple values.</param>
        /// <param name="state">Visitor state.</param>
        /// <returns>The result of the visit operation.</returns>
        TResult Visit(Property property, IEnumerable<Tuple<int, string>> value, TState state);
    }
}
