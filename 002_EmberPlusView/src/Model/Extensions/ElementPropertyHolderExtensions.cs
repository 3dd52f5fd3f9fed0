/*
 * Overloads of AddOrUpdate that wrap a long, string or bool in a Variant and forward it to the
 * holder's Variant-taking AddOrUpdate, so callers need not build the Variant themselves.
 */
using Lanrotor.Common.Types;

namespace EmberPlusView.Model.Extensions
{
    internal static class ElementPropertyHolderExtensions
    {
        public static void AddOrUpdate(this ElementPropertyHolder holder, string name, long value)
        {
            holder.AddOrUpdate(name, new Variant(value));
        }

        public static void AddOrUpdate(this ElementPropertyHolder holder, string name, string value)
        {
            holder.AddOrUpdate(name, new Variant(value));
        }

        public static void AddOrUpdate(this ElementPropertyHolder holder, string name, bool value)
        {
            holder.AddOrUpdate(name, new Variant(value));
        }
    }
}
