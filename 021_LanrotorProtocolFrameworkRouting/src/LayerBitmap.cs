namespace Lanrotor.Protocol.Framework.Routing
{
    using Lanrotor.Protocol.Drivers;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents a bit vector of active matrix layer indices.
    /// </summary>
    public struct LayerBitmap
        : IEquatable<LayerBitmap>
    {
        public static LayerBitmap FromMatrixLayer(Layer layer)
        {
            // Index is an int shifted as int, so only indices 0 to 31 give a distinct bit; for
            // example layer 3 gives 8.
            return new LayerBitmap(1 << layer.Index);
        }

        public static LayerBitmap FromMatrixLayer(IEnumerable<Layer> layers)
        {
            // Bits are OR-ed, so a duplicate layer leaves its bit set once; layers 1 and 1 give 2,
            // as if layer 1 alone.
            long bitmap = layers.Aggregate(0L, (bits, layer) => bits | (long)(1 << layer.Index));

            return new LayerBitmap(bitmap);
        }

        public static LayerBitmap FromBitmap(long bitmap)
        {
            return new LayerBitmap(bitmap);
        }

        /// <summary>
        /// Creates a new bitmap from a given bit vector.
        /// </summary>
        private LayerBitmap(long bitmap)
            : this()
        {
            this._bitmap = bitmap;
        }

        /// <summary>
        /// Gets the bitmap.
        /// </summary>
        public long Bitmap
        {
            get { return this._bitmap; }
        }

        /// <summary>
        /// Indicates if a certain layer is present by it's integer index. 
        /// </summary>
        public bool this[int index]
        {
            // For example a bitmap of 5 reports layers 0 and 2 as present.
            get { return (this._bitmap & (1 << index)) != 0; }
        }

        /// <summary>
        /// Enumerates all layers in this bit mask.
        /// </summary>
        public IEnumerable<Layer> EnumerateActiveLayers()
        {
            var bitmap = this._bitmap;
            // Stops once no higher bits remain; a zero or negative bitmap yields no layers.
            for (int layer = 0; bitmap > 0; ++layer, bitmap >>= 1)
            {
                if ((bitmap & 1) != 0)
                {
                    yield return Layer.DefaultAt(layer);
                }
            }
        }

        /// <summary>
        /// Returns a text describing the active layers of this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> holding the bitmap in binary form.
        /// </returns>
        public override string ToString()
        {
            // For example a bitmap of 5 prints as 101b.
            return string.Format("Bitmap (Layers = {0}b)", Convert.ToString(this._bitmap, 2));
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer that is the hash code for this instance.
        /// </returns>
        public override int GetHashCode()
        {
            return this._bitmap.GetHashCode();
        }

        /// <summary>
        /// Checks equality to another object. 
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        /// <returns>
        /// True or false.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Only a boxed LayerBitmap can be equal; any other type returns false.
            return obj != null && obj.GetType() == this.GetType() && this.Equals((LayerBitmap)obj);
        }

        /// <summary>
        /// Checks logical equality by another Bitmap instance.
        /// </summary>
        /// <param name="other">
        /// The other.
        /// </param>
        /// <returns>
        /// True or false.
        /// </returns>
        public bool Equals(LayerBitmap other)
        {
            return this._bitmap == other._bitmap;
        }

        private readonly long _bitmap;
    }
}
