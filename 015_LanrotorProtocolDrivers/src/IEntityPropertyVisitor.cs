/*
 * Receives an entity's properties one value at a time, each tagged with its Property flag. It has
 * no int or float overload, so AddPropertyIfRequired widens those values to long and double.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System;
    using System.Collections.Generic;


    /// <remarks>
    /// Please turn off the formatter.
    /// </remarks>
    public interface IEntityPropertyVisitor
    {
        #region Methods

        void AddProperty(Property property, string value);

        void AddProperty(Property property, bool value);

        void AddProperty(Property property, long value);

        void AddProperty(Property property, double value);

        void AddProperty(Property property, byte[] value);

        void AddProperty(Property property, IEnumerable<string> enumeration);

        void AddProperty(Property property, IEnumerable<Tuple<int, string>> enumeration);
        #endregion
    }
}
