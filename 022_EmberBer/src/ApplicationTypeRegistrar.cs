using System.Collections.Generic;

namespace Ember.Ber
{
    /// <summary>
    /// A static helper class for the registration
    /// of application types. An assembly
    /// is free to register its own application types, which may then
    /// emit user-friendly human readable messages via <see cref="TryGetTypeName(ApplicationType, out string)"/>.
    ///
    /// </summary>
    internal static class ApplicationTypeRegistrar
    {
        /// <summary>
        /// Registers the specified application type with the
        /// specified name, overwriting a previous name if one existed for the type.
        /// </summary>
        /// <param name="type">The application type to register.</param>
        /// <param name="name">The name to register the type under.</param>
        public static void Register(ApplicationType type, string name)
        {
            // The table is keyed by the numeric value, so two types sharing a value share one
            // name, and the last registration wins.
            s_names[type.Value] = name;
        }
        /// <summary>
        /// Attempts to get the effective, registered name of the specified type.
        /// </summary>
        /// <param name="type">The type to check, This value must not be null.</param>
        /// <param name="name">The string to emit the type name to.</param>
        /// <returns>True if a name was assigned to the type, otherwise false.</returns>
        public static bool TryGetTypeName(ApplicationType type, out string name)
        {
            // This returns false rather than throwing when no name was registered, so callers can
            // fall back to a generic description.
            return s_names.TryGetValue(type.Value, out name);
        }
        /// <summary>
        /// The internal table of registered names.
        /// </summary>
        private static readonly Dictionary<int, string> s_names = new Dictionary<int, string>();
    }
}
