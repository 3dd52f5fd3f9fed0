using System;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Math;
using Lanrotor.Common.Types;
using Lanrotor.Protocol.Drivers;
using Range = Lanrotor.Common.Math.Range;

namespace Lanrotor.Protocol.Framework.Binding
{
    /// <summary>
    ///     Represents a pair of a protocol instance and a layer range associated with the protocol with an optional context.
    /// </summary>
    public sealed class LayerBinding<TContext> : Binding<TContext>
    {
        /// <summary>
        ///     Layer count of preceding protocols.
        /// </summary>
        private readonly int _layerOffset;

        /// <summary>
        /// layerOffset is the first global layer owned by the protocol; the global range covers
        /// LayerCount layers from there.
        /// </summary>
        internal LayerBinding(int layerOffset, IProtocol protocol, TContext context)
            : base(protocol, context)
        {
            _layerOffset = layerOffset;
            if (protocol.Description.LayerCount > 0)
            {
                // For example, offset 4 with LayerCount 3 gives the global range 4..6 and the
                // local range 0..2.
                LayerRange = Range.Create(layerOffset, layerOffset +
                                                       protocol.Description.LayerCount - 1);
                LocalLayerRange = Range.Create(0, protocol.Description.LayerCount - 1);
            }
            else
            {
                // A protocol without layers gets the marker range -1..-1, and LocalLayerRange
                // stays at its default value.
                LayerRange = Range.Create(-1, -1);
            }
        }

        /// <summary>
        ///     Gets the layer range provided by the attached protocol.
        /// </summary>
        public Range<int> LayerRange { get; }

        /// <summary>
        ///     Gets the local layer range provided by the attached protocol.
        /// </summary>
        public Range<int> LocalLayerRange { get; }

        /// <summary>
        /// Gets the local index within the attached protocol for the specified global-time layer
        /// index.
        /// </summary>
        /// <param name="layer">Zero-based global-time layer index.</param>
        public Layer GetLocalLayer(Layer layer)
        {
            // No range check is made; a global layer below the offset gives a negative local
            // index.
            return Layer.DefaultAt((int)layer - _layerOffset);
        }

        /// <summary>
        /// Gets the global-time layer for the specified local layer index within the attached
        /// protocol.
        /// </summary>
        /// <param name="layer">Zero-based local layer index.</param>
        public Layer GetProxyLayer(Layer layer)
        {
            return Layer.DefaultAt((int)layer + _layerOffset);
        }
    }
}
