using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Framework.Gadgets.Serialization;

namespace Lanrotor.Protocol.Framework.Gadgets.Extensions
{
    /// <summary>
    /// Provides extensions for the <see cref="IEnumerationProvider"/> type.
    /// </summary>
    public static class EnumerationProviderExtension
    {
        /// <summary>
        /// Converts a non consecutive collection of enumeration values into a sequence of values such that any missing value in the
        /// enumeration is replaced by a <paramref name="placeholder"/>.
        /// </summary>
        /// <param name="provider">Specifies the enumeration provider.</param>
        /// <param name="placeholder">Specifies the placeholder of a value in the enumeration not found.</param>
        /// <returns>The non consecutive collection of enumeration values expressed as a sequence of values.</returns>
        public static IEnumerable<string> ToConsecutiveCollection(this IEnumerationProvider provider, string placeholder)
        {
            Contract.ArgumentNotNull(provider, "provider");
            Contract.ArgumentNotNull(placeholder, "placeholder");

            var values = provider.Enumeration.ToArray();
            // Max throws on an empty enumeration. Indices 0 and 3 give a count of 4 and the result
            // [name0, placeholder, placeholder, name3].
            var count = 1 + values.Max(entry => entry.Index);
            var consec = Enumerable.Repeat(placeholder, count).ToArray();

            foreach (var entry in values)
            {
                // A negative Index throws here. If two entries share an Index, the later one's
                // name is kept.
                consec[entry.Index] = entry.Name;
            }

            return consec;
        }

        /// <summary>
        /// Sets an enumeration from the given consecutive collection entries on the provider.
        /// </summary>
        /// <param name="provider">Specifies the enumeration provider.</param>
        /// <param name="values">Specifies the collection of values to be enumerated.</param>
        public static void SetEnumeration(this IEnumerationProvider provider, IEnumerable<string> values)
        {
            Contract.ArgumentNotNull(provider, "provider");
            Contract.ArgumentNotNull(values, "values");

            // Indices are assigned by position starting at 0, so the result is always consecutive.
            provider.Enumeration = values.Select((value, i) => new EnumerationEntry(value, i));
        }

        /// <summary>
        /// Sets an enumeration from the given collection entries on the provider.
        /// </summary>
        /// <param name="provider">Specifies the enumeration provider.</param>
        /// <param name="values">Specifies the collection of contracts.</param>
        public static void SetEnumeration(this IEnumerationProvider provider, IEnumerable<EnumerationEntryContract> values)
        {
            Contract.ArgumentNotNull(provider, "provider");
            Contract.ArgumentNotNull(values, "values");

            // Entries keep the contract's Index and Name as given; no check for gaps or duplicates
            // is made here.
            provider.Enumeration = values.Select(contract => new EnumerationEntry(contract.Name, contract.Index));
        }

        /// <summary>
        /// Gets the serialization contract of the enumeration provider.
        /// </summary>
        /// <param name="provider">Specifies the enumeration provider.</param>
        /// <returns>The collection of contracts.</returns>
        public static EnumerationEntryContract[] GetSerializationContract(this IEnumerationProvider provider)
        {
            // Returns a new array, so changes to it do not reach the provider.
            return provider.Enumeration
                .Select(entry => new EnumerationEntryContract { Index = entry.Index, Name = entry.Name })
                .ToArray();
        }
    }
}
