/*
 * Supplies one shared reporter per value type (bool, byte array, int, long, double and string),
 * and each one hands the visited property to the visitor's AddPropertyIfRequired extension. The
 * static field initializers create each reporter once, and the public properties return those same
 * instances. None of the reporters hold state, so one instance can serve every caller. Callers
 * receive only the interface, so the concrete types stay hidden and the Visit method is the only
 * way to use them. The byte array reporter is the only one that checks its value: a null array is
 * dropped before it reaches the visitor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Lanrotor.Protocol.Drivers;
using Lanrotor.Protocol.Drivers.Extensions;

namespace Lanrotor.Protocol.Framework.Gadgets
{
    /// <summary>
    /// Defines a property reporter.
    /// </summary>
    /// <typeparam name="T">The value type of the property.</typeparam>
    public interface IEntityPropertyReporter<T>
    {
        /// <summary>
        /// Visits a property.
        /// </summary>
        /// <param name="visitor">Specifies the property visitor.</param>
        /// <param name="required">Specifies the required property name.</param>
        /// <param name="property">Specifies the property name.</param>
        /// <param name="value">Specifies the property value.</param>
        void Visit(IEntityPropertyVisitor visitor, Property required, Property property, T value);
    }

    /// <summary>
    /// Provides entity property reporters.
    /// </summary>
    public static class EntityPropertyReporter
    {
        /// <summary>
        /// Each reporter is built once, when the type is first initialized. Because the reporters
        /// have no fields, sharing a single instance cannot carry data from one visit into the
        /// next.
        /// </summary>
        private static readonly IEntityPropertyReporter<bool> s_bool = new BoolReporter();
        private static readonly IEntityPropertyReporter<byte[]> s_byteArray = new ByteArrayReporter();
        private static readonly IEntityPropertyReporter<int> s_int32 = new Int32Reporter();
        private static readonly IEntityPropertyReporter<long> s_int64 = new Int64Reporter();
        private static readonly IEntityPropertyReporter<double> s_double = new DoubleReporter();
        private static readonly IEntityPropertyReporter<string> s_string = new StringReporter();

        /// <summary>
        /// Gets a default <see cref="bool"/> reporter.
        /// </summary>
        public static IEntityPropertyReporter<bool> Bool
        {
            // The getter hands back the cached instance and never builds a new one, so every call
            // returns the same reference.
            get { return s_bool; }
        }

        /// <summary>
        /// Gets a default <see cref="byte"/>[] reporter.
        /// </summary>
        public static IEntityPropertyReporter<byte[]> ByteArray
        {
            get { return s_byteArray; }
        }

        /// <summary>
        /// Gets a default <see cref="int"/> reporter.
        /// </summary>
        public static IEntityPropertyReporter<int> Int32
        {
            get { return s_int32; }
        }

        /// <summary>
        /// Gets a default <see cref="long"/> reporter.
        /// </summary>
        public static IEntityPropertyReporter<long> Int64
        {
            get { return s_int64; }
        }

        /// <summary>
        /// Gets a default <see cref="double"/> reporter.
        /// </summary>
        public static IEntityPropertyReporter<double> Double
        {
            get { return s_double; }
        }

        /// <summary>
        /// Gets a default <see cref="string"/> reporter.
        /// </summary>
        public static IEntityPropertyReporter<string> String
        {
            get { return s_string; }
        }

        /// <summary>
        /// The nested reporters are private and implement Visit explicitly. Outside code can reach
        /// them only through the interface type that the public properties return.
        /// </summary>
        private sealed class BoolReporter : IEntityPropertyReporter<bool>
        {
            #region IEntityPropertyReporter<bool> Members

            /// <summary>
            /// The suppression rests on the class being sealed. Because no subclass can exist, no
            /// derived type could need a non-interface route to Visit.
            /// </summary>
            [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Class is sealed.")]
            void IEntityPropertyReporter<bool>.Visit(IEntityPropertyVisitor visitor, Property required, Property property, bool value)
            {
                // The required name, the property name and the value are all passed on unchanged.
                // Any decision to add or skip the property is left to the extension method.
                visitor.AddPropertyIfRequired(required, property, value);
            }

            #endregion IEntityPropertyReporter<bool> Members
        }

        private sealed class ByteArrayReporter : IEntityPropertyReporter<byte[]>
        {
            #region IEntityPropertyReporter<byte[]> Members

            [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Class is sealed.")]
            void IEntityPropertyReporter<byte[]>.Visit(IEntityPropertyVisitor visitor, Property required, Property property, byte[] value)
            {
                // A null array ends the visit without touching the visitor. As a result, an absent
                // byte array produces no property at all, not a property with a null value.
                if (value == null)
                {
                    return;
                }

                // This line is reached only for a non-null array. The array reference itself is
                // passed on as it is.
                visitor.AddPropertyIfRequired(required, property, value);
            }

            #endregion IEntityPropertyReporter<byte[]> Members
        }

        /// <summary>
        /// Each numeric reporter is bound to its exact C# type. A caller holding an int uses Int32,
        /// and a caller holding a long uses Int64.
        /// </summary>
        private sealed class Int32Reporter : IEntityPropertyReporter<int>
        {
            #region IEntityPropertyReporter<int> Members

            [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Class is sealed.")]
            void IEntityPropertyReporter<int>.Visit(IEntityPropertyVisitor visitor, Property required, Property property, int value)
            {
                visitor.AddPropertyIfRequired(required, property, value);
            }

            #endregion IEntityPropertyReporter<int> Members
        }

        private sealed class Int64Reporter : IEntityPropertyReporter<long>
        {
            #region IEntityPropertyReporter<long> Members

            [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Class is sealed.")]
            void IEntityPropertyReporter<long>.Visit(IEntityPropertyVisitor visitor, Property required, Property property, long value)
            {
                visitor.AddPropertyIfRequired(required, property, value);
            }

            #endregion IEntityPropertyReporter<long> Members
        }

        /// <summary>
        /// The double value is forwarded as given. Any rounding or formatting is left to the
        /// visitor side.
        /// </summary>
        private sealed class DoubleReporter : IEntityPropertyReporter<double>
        {
            #region IEntityPropertyReporter<double> Members

            [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Class is sealed.")]
            void IEntityPropertyReporter<double>.Visit(IEntityPropertyVisitor visitor, Property required, Property property, double value)
            {
                visitor.AddPropertyIfRequired(required, property, value);
            }

            #endregion IEntityPropertyReporter<double> Members
        }

        /// <summary>
        /// Unlike the byte array reporter, this reporter has no null check. A null string therefore
        /// goes on to the visitor.
        /// </summary>
        private sealed class StringReporter : IEntityPropertyReporter<string>
        {
            #region IEntityPropertyReporter<string> Members

            [SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Class is sealed.")]
            void IEntityPropertyReporter<string>.Visit(IEntityPropertyVisitor visitor, Property required, Property property, string value)
            {
                // The string reaches the extension as it is, including when it is null or empty.
                // Handling of those cases depends on AddPropertyIfRequired.
                visitor.AddPropertyIfRequired(required, property, value);
            }

            #endregion IEntityPropertyReporter<string> Members
        }
    }
}
