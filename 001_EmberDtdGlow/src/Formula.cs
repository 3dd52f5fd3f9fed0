/*
 * A pair of formulas, provider-to-consumer and consumer-to-provider, carried on the wire as one
 * string joined by a newline.
 */
using System;
using Ember.Ber;

namespace Ember.Dtd.Glow {
    public struct Formula : IEncodable {
        public Formula(
            string providerToConsumer,
            string consumerToProvider) {
            if (providerToConsumer == null) throw new ArgumentNullException("providerToConsumer");
            if (consumerToProvider == null) throw new ArgumentNullException("consumerToProvider");

            ProviderToConsumer = providerToConsumer;
            ConsumerToProvider = consumerToProvider;
        }

        internal Formula(string value) {
            ProviderToConsumer = string.Empty;
            ConsumerToProvider = string.Empty;

            if (value == null) return;

            // Only the first two newline-separated parts are used: "a\nb\nc" gives "a" and "b",
            // while "a" leaves ConsumerToProvider empty.
            var parts = value.Split('\n');
            if (parts.Length > 0)
                ProviderToConsumer = parts[0];

            if (parts.Length > 1)
                ConsumerToProvider = parts[1];
        }

        public string ProviderToConsumer { get; }
        public string ConsumerToProvider { get; }

        private static string ToStringOrDefault(string value)
        {
            // A default Formula struct has null properties, and this writes them as empty strings.
            return value ?? string.Empty;
        }

        void IEncodable.Encode(Encoder output, Tag outerTag) {
            output.Write(outerTag, $"{ToStringOrDefault(ProviderToConsumer)}\n{ToStringOrDefault(ConsumerToProvider)}");
        }
    }
}
