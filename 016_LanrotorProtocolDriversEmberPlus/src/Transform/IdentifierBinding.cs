/*
 * Builds root-level Glow node collections for identifier bindings. Each node is numbered and named
 * from a binding identifier, and its online state comes from the override when one is given, or
 * else from the binding's protocol. In single-node mode the result is one root node built from the
 * binding's RootIdentifier instead of its own Identifier. Otherwise each binding becomes its own
 * root node. The Property flags decide whether the identifier and online state are written at all.
 */
using System.Linq;
using Ember.Dtd.Glow;
using Lanrotor.Common.Io.Extensions;
using Lanrotor.Protocol.Framework.Binding;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Transform
{
    internal static class IdentifierBinding
    {
        public static ElementCollection Create<T>(IdentifierBindings<T> bindings, Property properties, bool? onlineStateOverride = null)
        {
            // If no binding is visible as a single node, single-node mode falls through and a root
            // node is still produced for every binding.
            if (bindings.IsSingleNodeBinding)
            {
                // Only the first visible binding is used, and any other bindings are left out of
                // the reply.
                var single = bindings.Bindings.FirstOrDefault(consumer => consumer.IsVisibleAsSingleNode);
                if (single != null)
                {
                    return CreateSingleBinding(single, properties, onlineStateOverride);
                }
            }
            return Root.Create(bindings.Bindings.Select(binding =>
            {
                var node = new Ember.Dtd.Glow.Node(binding.Identifier.Number) {IsRoot = true};
                if (IsProperty.Set(properties, Property.Identifier))
                {
                    node.Identifier = binding.Identifier.Name;
                }
                if (IsProperty.Set(properties, Property.IsOnline))
                {
                    // A non-null override wins. For example, false marks every node offline
                    // whatever the protocols report.
                    node.IsOnline = onlineStateOverride ?? binding.Protocol.IsOnline();
                }
                return node;
            }));
        }

        public static ElementCollection Create<T>(IdentifierBinding<T> binding, Property properties, bool? onlineStateOverride = null)
        {
            if (binding.IsVisibleAsSingleNode)
            {
                return CreateSingleBinding(binding, properties, onlineStateOverride);
            }

            var node = new Ember.Dtd.Glow.Node(binding.Identifier.Number) {IsRoot = true};
            if (IsProperty.Set(properties, Property.Identifier))
            {
                node.Identifier = binding.Identifier.Name;
            }
            if (IsProperty.Set(properties, Property.IsOnline))
            {
                node.IsOnline = onlineStateOverride ?? binding.Protocol.IsOnline();
            }
            return Root.Create(new[] { node });
        }

        private static ElementCollection CreateSingleBinding<T>(IdentifierBinding<T> binding, Property properties, bool? onlineStateOverride = null)
        {
            // The node uses RootIdentifier for both its number and its name, unlike the
            // per-binding nodes, which use Identifier.
            var node = new Ember.Dtd.Glow.Node(binding.RootIdentifier.Number) {IsRoot = true};
            if (IsProperty.Set(properties, Property.Identifier))
            {
                node.Identifier = binding.RootIdentifier.Name;
            }
            if (IsProperty.Set(properties, Property.IsOnline))
            {
                node.IsOnline = onlineStateOverride ?? binding.Protocol.IsOnline();
            }
            return Root.Create(new[] { node });
        }
    }
}
