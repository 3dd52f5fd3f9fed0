using System;
using System.Linq;
using Lanrotor.Common.Validation;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Gadgets.Model.Impl
{
    /// <summary>
    /// Int64 parameter whose enumeration list comes from a provider and is re-reported whenever the
    /// provider signals a change.
    /// </summary>
    internal sealed class EnumParameter : Parameter<long>
    {
        private readonly IEnumerationProvider _provider;

        public EnumParameter(ParameterCreateContext<long> context, IEnumerationProvider provider)
            : base(context)
        {
            Contract.ArgumentNotNull(provider, nameof(provider));

            _provider = provider;
            // The handler is subscribed to the provider and never detached here, so the provider
            // holds a reference to this parameter.
            _provider.EnumerationChanged += Provider_EnumerationChanged;
        }

        /// <summary>
        /// Handles ValueEnumeration itself and returns it, so the base Visit removes that flag before the
        /// generic property set is visited.
        /// </summary>
        protected override Property OnVisit(IEntityPropertyVisitor node, Property required)
        {
            if (required.HasFlag(Property.ValueEnumeration))
            {
                // Reads the provider's current enumeration at visit time, so the reported list is
                // always the latest one.
                node.AddProperty(Property.ValueEnumeration, _provider.Enumeration.Select(entry => entry.AsTuple));
                return Property.ValueEnumeration;
            }
            return default(Property);
        }

        private void Provider_EnumerationChanged(object sender, EventArgs e)
        {
            // Value is marked together with ValueEnumeration because a list change may alter how the
            // current value maps to an entry.
            MarkDirty(Property.ValueEnumeration | Property.Value, true);
        }
    }
}
