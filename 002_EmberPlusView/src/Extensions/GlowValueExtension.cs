/*
 * Gives a GLOW value a Value() extension that returns the Variant built by Converter.Value.
 */
using EmberPlusView.ValueConverters;
using Lanrotor.Common.Types;

namespace EmberPlusView.Extensions
{
    internal static class GlowValueExtension
    {
        public static Variant Value(this Ember.Dtd.Glow.Value value)
        {
            return Converter.Value(value);
        }
    }
}
