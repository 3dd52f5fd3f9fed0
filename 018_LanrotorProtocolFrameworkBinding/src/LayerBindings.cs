/*
 * Maps each global layer index to the binding whose protocol covers it, so a global layer can be
 * turned into a protocol plus a local layer. The table key of a protocol, an Int32 or Int64, is
 * its layer offset. CreateBinding builds the binding from that key, and OnAddBinding and
 * OnRemoveBinding, run by the base class on the dispatcher, fill and clear the index map.
 */
using System;
using System.Collections.Generic;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Binding
{
    /// <summary>
    /// Represents a collection of <see cref="LayerBinding{TContext}"/> objects.
    /// </summary>
    /// <typeparam name="TContext">Type of the optional private data of a binding.</typeparam>
    public sealed class LayerBindings<TContext> : ProtocolBindings<LayerBinding<TContext>, TContext>
    {
        private readonly Dictionary<int, LayerBinding<TContext>> _layerToBinding =
            new Dictionary<int, LayerBinding<TContext>>();

        public LayerBindings(
            bool synchronizeProtocolEvents,
            IAgent dispatcher,
            ProtocolTable table,
            Action<LayerBinding<TContext>> bindingInitializer = null
        )
            : base(synchronizeProtocolEvents, dispatcher, table, new[] { VariantType.Int32, VariantType.Int64 }, bindingInitializer)
        {
        }

        /// <summary>
        /// Gets the binding covering the specified global-time layer together with the local layer
        /// within the bound protocol.
        /// </summary>
        public bool TryGetBinding(Layer proxyLayer, out LayerBinding<TContext> binding, out Layer local)
        {
            AssertIsWithinDispatchter();
            AssertNotDisposed();
            // For example, a binding with offset 4 and three layers covers layers 4 to 6, so layer
            // 5 returns that binding with local layer 5 - 4 = 1.
            if (_layerToBinding.TryGetValue(proxyLayer.Index, out binding))
            {
                local = binding.GetLocalLayer(proxyLayer);
                return true;
            }

            local = default(Layer);
            return false;
        }

        protected override LayerBinding<TContext> CreateBinding(Variant value, IProtocol protocol)
        {
            // Int64 keys are also read through AsInt32.
            return new LayerBinding<TContext>(value.AsInt32(), protocol, default(TContext));
        }

        protected override void OnAddBinding(LayerBinding<TContext> binding)
        {
            // A protocol with no layers has the range -1..-1 and adds no entries. A later binding
            // whose range overlaps an earlier one takes over the shared indices.
            if (binding.LayerRange.Maximum > -1)
            {
                for (var index = binding.LayerRange.Minimum; index <= binding.LayerRange.Maximum; index++)
                {
                    _layerToBinding[index] = binding;
                }
            }
        }

        protected override void OnRemoveBinding(LayerBinding<TContext> binding)
        {
            // For a layerless binding this loop removes only key -1, which OnAddBinding never
            // stores.
            for (var index = binding.LayerRange.Minimum; index <= binding.LayerRange.Maximum; index++)
            {
                _layerToBinding.Remove(index);
            }
        }
    }
}
