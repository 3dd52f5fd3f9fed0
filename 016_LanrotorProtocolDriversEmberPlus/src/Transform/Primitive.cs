namespace Lanrotor.Protocol.Drivers.EmberPlus.Transform
{
    using Ember.Ber;
    using Ember.Dtd.Glow;
    using Lanrotor.Common.Types;
    using Lanrotor.Protocol.Framework.Gadgets;
    using System;
    using System.Diagnostics.CodeAnalysis;

    using FrameworkMatrixType = Lanrotor.Protocol.Drivers.MatrixType;

    /// <summary>
    /// Provides converter methods for primitive types and simple structures.
    /// Values are mostly converted using assignment to or from enumeration
    /// literals, static property members or primitive conversion.
    /// 
    /// Most methods are presented in direct/inverse pairs with the sepcific 
    /// method name <see cref="Value(Variant)"/>, <see cref="AddressMode(MatrixAddressMode)"/>, etc.
    /// 
    /// Special converters are named accoriding to the property semantic meaning
    /// like <see cref="PropertiesFromDirFieldMask"/> or if they are enumeration
    /// values, i.e. have a type assocaited, with <see cref="ParameterType(VariantType)"/>,
    /// <see cref="ParameterType(Ember.Dtd.Glow.ParameterType)"/>, etc.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal struct Primitive
    {

        /// <summary>
        /// Write-only access counts as writeable together with read-write. Read access and any
        /// other value count as not writeable.
        /// </summary>
        public static bool IsWriteable(Access access)
        {
            return access == Access.ReadWrite || access == Access.Write;
        }
        #region DirFieldMask
        /// <summary>
        /// Maps <see cref="DirFieldMask"/> to <see cref="Property"/> mask.
        /// </summary>
        /// <param name="mask">enumeration value.</param>
        /// <returns>transformed value.</returns>
        public static Property PropertiesFromDirFieldMask(DirFieldMask? mask)
        {
            // A null mask becomes the default enum value here only so that the comparisons below
            // have a value to test. The null case itself is caught by the HasValue check.
            var value = mask ?? default(DirFieldMask);

            var result = Property.None;

            // All and undefined properties means in this case all
            // properties:
            if (mask == DirFieldMask.All || !mask.HasValue)
            {
                // A missing mask requests the full default property set, the same as an explicit
                // All. Property.All leaves out the matrix connections, which a matrix directory
                // carries as well.
                result = Property.All | Property.MatrixConnections;
            }
            else if (value == DirFieldMask.Default)
            {
                result |= Property.All | Property.MatrixConnections;
            }
            else if (value == DirFieldMask.Connections)
            {
                result |= Property.MatrixConnections;
            }
            else if (value == DirFieldMask.Description)
            {
                result |= Property.Description;
            }
            else if (value == DirFieldMask.Identifier)
            {
                result |= Property.Identifier;
            }
            else if (value == DirFieldMask.Value)
            {
                result |= Property.Value;
            }

            // Masks that match no listed value return Undefined, so the request selects no
            // properties.
            return result;
        }
        #endregion

        #region ConnectionOperation
        /// <summary>
        /// Maps enumeration from protocol layer to framework layer.
        /// </summary>
        /// <param name="value">enumeration value.</param>
        /// <returns>transformed value.</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Validated Before")]
        public static ConnectionOperationType ConnectionOperation(Ember.Dtd.Glow.ConnectionOperation value)
        {
            // Any operation other than Connect or Disconnect is treated as absolute, including
            // values that are unknown.
            if (value == Ember.Dtd.Glow.ConnectionOperation.Disconnect)
            {
                return ConnectionOperationType.Disconnect;
            }

            if (value == Ember.Dtd.Glow.ConnectionOperation.Connect)
            {
                return ConnectionOperationType.Connect;
            }

            return ConnectionOperationType.Absolute;
        }

        /// <summary>
        /// Maps enumeration from framework layer to protocol layer.
        /// </summary>
        /// <param name="value">enumeration value.</param>
        /// <returns>transformed value.</returns>
        public static Ember.Dtd.Glow.ConnectionOperation ConnectionOperation(ConnectionOperationType value)
        {
            // Any value that is not Connect or Disconnect maps to Absolute, so an unknown
            // framework value replaces the connections instead of adding to them.
            if (value == ConnectionOperationType.Connect)
            {
                return Ember.Dtd.Glow.ConnectionOperation.Connect;
            }

            if (value == ConnectionOperationType.Disconnect)
            {
                return Ember.Dtd.Glow.ConnectionOperation.Disconnect;
            }

            return Ember.Dtd.Glow.ConnectionOperation.Absolute;
        }

        #endregion

        #region ParameterType

        /// <summary>
        /// Maps enumeration from framework layer to protocol layer.
        /// </summary>
        /// <param name="value">enumeration value.</param>
        /// <returns>transformed value.</returns>
        public static Ember.Dtd.Glow.ParameterType ParameterType(VariantType value)
        {
            // Both integer widths map to Integer and both floating widths map to Real. Going the
            // other way, the reverse mapping always yields Int64 or Double, so the width does not
            // survive a round trip.
            switch (value)
            {
                case VariantType.Int32:
                case VariantType.Int64:
                    return Ember.Dtd.Glow.ParameterType.Integer;

                case VariantType.Single:
                case VariantType.Double:
                    return Ember.Dtd.Glow.ParameterType.Real;

                case VariantType.Octets:
                    return Ember.Dtd.Glow.ParameterType.Octets;

                case VariantType.Bool:
                    return Ember.Dtd.Glow.ParameterType.Boolean;

                case VariantType.String:
                    return Ember.Dtd.Glow.ParameterType.String;

                // Variant types with no protocol counterpart become Trigger.
                default:
                    return Ember.Dtd.Glow.ParameterType.Trigger;
            }
        }

        /// <summary>
        /// Maps enumeration from protocol layer to framework layer.
        /// </summary>
        /// <param name="value">enumeration value.</param>
        /// <returns>transformed value.</returns>
        public static VariantType ParameterType(Ember.Dtd.Glow.ParameterType value)
        {
            // Enumeration and Trigger come back as Int64, because the framework carries
            // enumeration indices and trigger values as integers.
            switch (value)
            {
                case Ember.Dtd.Glow.ParameterType.Integer:
                    return VariantType.Int64;

                case Ember.Dtd.Glow.ParameterType.Real:
                    return VariantType.Double;

                case Ember.Dtd.Glow.ParameterType.Boolean:
                    return VariantType.Bool;

                case Ember.Dtd.Glow.ParameterType.Octets:
                    return VariantType.Octets;

                case Ember.Dtd.Glow.ParameterType.String:
                    return VariantType.String;

                case Ember.Dtd.Glow.ParameterType.Enumeration:
                    return VariantType.Int64;

                case Ember.Dtd.Glow.ParameterType.Trigger:
                default:
                    return VariantType.Int64;
            }
        }

        #endregion

        #region MatrixAddressMode

        /// <summary>
        /// Maps enumeration from framework layer to protocol layer.
        /// </summary>
        /// <param name="value">enumeration value.</param>
        /// <returns>transformed value.</returns>
        public static MatrixAddressingMode AddressMode(MatrixAddressMode value)
        {
            // Only NonLinear addressing maps to NonLinear. Every other framework mode,
            // including unknown ones, becomes Linear.
            if (value == MatrixAddressMode.NonLinear)
            {
                return MatrixAddressingMode.NonLinear;
            }

            return MatrixAddressingMode.Linear;
        }

        /// <summary>
        /// Maps enumeration from protocol layer to framework layer.
        /// </summary>
        /// <param name="value">enumeration value.</param>
        /// <returns>transformed value.</returns>
        public static MatrixAddressMode AddressMode(MatrixAddressingMode value)
        {
            // Only NonLinear maps to NonLinear. Every other protocol mode, including unknown ones, maps
            // back to Linear.
            if (value == MatrixAddressingMode.NonLinear)
            {
                return MatrixAddressMode.NonLinear;
            }

            return MatrixAddressMode.Linear;
        }

        #endregion

        #region MatrixType

        /// <summary>
        /// Maps enumeration from framework layer to protocol layer.
        /// </summary>
        /// <param name="value">enumeration value.</param>
        /// <returns>transformed value.</returns>
        public static Ember.Dtd.Glow.MatrixType MatrixType(FrameworkMatrixType value)
        {
            // OneToOne is also the fallback, so unknown framework matrix types are sent as
            // one-to-one.
            if (value == FrameworkMatrixType.OneToN)
            {
                return Ember.Dtd.Glow.MatrixType.OneToN;
            }

            if (value == FrameworkMatrixType.NxN)
            {
                return Ember.Dtd.Glow.MatrixType.NToN;
            }

            return Ember.Dtd.Glow.MatrixType.OneToOne;
        }

        /// <summary>
        /// Maps enumeration from protocol layer to framework layer.
        /// </summary>
        /// <param name="value">enumeration value.</param>
        /// <returns>transformed value.</returns>
        public static FrameworkMatrixType MatrixType(Ember.Dtd.Glow.MatrixType value)
        {
            // OneToOne is the fallback, so unknown protocol matrix types are read as one-to-one.
            if (value == Ember.Dtd.Glow.MatrixType.OneToN)
            {
                return FrameworkMatrixType.OneToN;
            }

            if (value == Ember.Dtd.Glow.MatrixType.NToN)
            {
                return FrameworkMatrixType.NxN;
            }

            return FrameworkMatrixType.OneToOne;
        }

        #endregion

        #region Value
        /// <summary>
        /// Converts <see cref="Ember.Dtd.Glow.Value"/> to <see cref="Variant"/>
        /// </summary>
        /// <param name="value">protocol layer value.</param>
        /// <returns>framework layer value.</returns>
        public static Variant Value(Ember.Dtd.Glow.Value value)
        {
            // The value's Type decides which accessor is read, so the matching As… member must
            // hold the payload.
            switch (value.Type)
            {
                case Ember.Dtd.Glow.ParameterType.Integer:
                    return new Variant(value.AsInteger);

                case Ember.Dtd.Glow.ParameterType.String:
                    return new Variant(value.AsString);

                case Ember.Dtd.Glow.ParameterType.Real:
                    return new Variant(value.AsReal);

                case Ember.Dtd.Glow.ParameterType.Boolean:
                    return new Variant(value.AsBoolean);

                case Ember.Dtd.Glow.ParameterType.Enumeration:
                    // Enumeration values are carried as their integer index.
                    return new Variant(value.AsInteger);

                case Ember.Dtd.Glow.ParameterType.Octets:
                    return new Variant(value.AsOctets.AsArray);

                default:
                    // An unrecognized protocol type yields an Int32 zero instead of throwing.
                    return new Variant(default(int));
            }
        }

        /// <summary>
        /// Converts <see cref="Variant"/> to <see cref="Ember.Dtd.Glow.Value"/>.
        /// </summary>
        /// <param name="value">framework layer value.</param>
        /// <returns>protocol layer value.</returns>
        public static Ember.Dtd.Glow.Value Value(Variant value)
        {
            switch (value.Type)
            {
                case VariantType.Int32:
                    // An Int32 is widened to long because the protocol value has one integer form.
                    // It comes back as Int64.
                    return new Ember.Dtd.Glow.Value(value.AsInt32());

                case VariantType.Int64:
                    return new Ember.Dtd.Glow.Value(value.AsInt64());

                case VariantType.Single:
                    // A Single is widened to double, so a round trip returns a Double. The
                    // conversion can add binary digits, for example 0.1f becomes
                    // 0.100000001490116.
                    return new Ember.Dtd.Glow.Value((double)value.AsSingle());

                case VariantType.Double:
                    return new Ember.Dtd.Glow.Value(value.AsDouble());

                case VariantType.Bool:
                    return new Ember.Dtd.Glow.Value(value.AsBool());

                case VariantType.String:
                    return new Ember.Dtd.Glow.Value(value.AsString());

                case VariantType.Octets:
                    return new Ember.Dtd.Glow.Value(new Octets(value.AsOctets()));

                default:
                    // An unrecognized variant type is sent as integer zero, which the inverse
                    // conversion turns into an Int64 zero.
                    return new Ember.Dtd.Glow.Value(default(Int64));
            }
        }
        #endregion

        #region TupleItemDescription
        /// <summary>
        /// Converts <see cref="FunctionItem"/> to <see cref="Ember.Dtd.Glow.TupleItemDescription"/>.
        /// </summary>
        /// <param name="item">framework layer value.</param>
        /// <returns>protocol layer value.</returns>
        public static Ember.Dtd.Glow.TupleItemDescription FunctionItem(FunctionItem item)
        {
            // The item type goes through the same framework-to-protocol mapping as parameters, so
            // types with no match become Trigger.
            return new Ember.Dtd.Glow.TupleItemDescription
            {
                Name = item.Name,
                Type = Primitive.ParameterType(item.Type)
            };
        }
        #endregion
    }
}
