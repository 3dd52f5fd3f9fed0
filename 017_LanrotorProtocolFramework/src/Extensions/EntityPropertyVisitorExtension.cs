/*
 * Passes the typed value held in a PropertyDataSet to an IEntityPropertyVisitor using double
 * dispatch. The data set's Accept calls back the Visit overload for its value type on a shared
 * private Visitor, and that overload forwards the value to the matching AddProperty call on the
 * visitor passed as state. AddPropertyIfRequired does the same, but only when the data set's flag
 * overlaps the required mask. Two values change type on the way: float is widened to double, and a
 * byte sequence becomes an array.
 */
using System.Collections.Generic;
using Lanrotor.Common;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Extensions
{
    public static class EntityPropertyVisitorExtension
    {
        /// <summary>
        /// The Visitor class has no fields, so a single instance serves every call. The target
        /// visitor travels as the Accept state argument and is not stored.
        /// </summary>
        private static readonly Visitor s_visitor = new Visitor();

        public static void AddProperty(this IEntityPropertyVisitor visitor, PropertyDataSet property) =>
            property.Accept(s_visitor, visitor);

        public static void AddPropertyIfRequired(
            this IEntityPropertyVisitor visitor,
            Property required,
            PropertyDataSet property)
        {
            // Bitwise AND of the two flag sets. For example, if required is Description|ValueMax
            // and the data set holds ValueMax, the result is non-zero and the data set is
            // forwarded; a data set holding only Description would still pass, but one holding
            // IsCommand would be skipped.
            if ((required & property.Property) != Property.None)
            {
                property.Accept(s_visitor, visitor);
            }
        }

        /// <summary>
        /// Unit is returned only to satisfy the generic result type; every overload returns
        /// Unit.Ignore and does its work through the state argument.
        /// </summary>
        private sealed class Visitor: IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>
        {
            Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, bool value, IEntityPropertyVisitor state)
            {
                state.AddProperty(property, value);
                return Unit.Ignore;
            }

            Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, int value, IEntityPropertyVisitor state)
            {
                state.AddProperty(property, value);
                return Unit.Ignore;
            }

            Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, long value, IEntityPropertyVisitor state)
            {
                state.AddProperty(property, value);
                return Unit.Ignore;
            }

            Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, float value, IEntityPropertyVisitor state)
            {
                // The cast makes the call go to the double overload, so a float value reaches the
                // visitor as a double.
                state.AddProperty(property, (double)value);
                return Unit.Ignore;
            }

            Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, double value, IEntityPropertyVisitor state)
            {
                state.AddProperty(property, value);
                return Unit.Ignore;
            }

            Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, string value, IEntityPropertyVisitor state)
            {
                state.AddProperty(property, value);
                return Unit.Ignore;
            }

            Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, byte[] value, IEntityPropertyVisitor state)
            {
                state.AddProperty(property, value);
                return Unit.Ignore;
            }

            Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, IEnumerable<byte> value, IEntityPropertyVisitor state)
            {
                // AsArray turns the byte sequence into an array, so the byte[] overload is the one
                // called.
                state.AddProperty(property, value.AsArray());
                return Unit.Ignore;
            }

            Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, IEnumerable<string> value, IEntityPropertyVisitor state)
            {
                state.AddProperty(property, value);
                return Unit.Ignore;
            }

            Unit IPropertyDataSetVisitor<IEntityPropertyVisitor, Unit>.Visit(Property property, IEnumerable<System.Tuple<int, string>> value, IEntityPropertyVisitor state)
            {
                state.AddProperty(property, value);
                return Unit.Ignore;
            }
        }
    }
}
