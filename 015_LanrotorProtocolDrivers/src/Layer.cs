/*
 * Wraps a layer index as a value that can be compared, hashed and implicitly converted to int.
 * DefaultAt serves indices 0 to 31 from a prebuilt table and constructs any other index on demand,
 * negative ones included, since nothing checks the range.
 */
namespace Lanrotor.Protocol.Drivers
{
    using System;
    using System.Linq;

    public struct Layer : IEquatable<Layer>, IComparable<Layer>
    {
        /// <summary>
        /// Holds Layer(0) through Layer(31), each stored at the position equal to its own index.
        /// </summary>
        private static readonly Layer[] s_layer = Enumerable.Range(0, 32).Select(layer => new Layer(layer)).ToArray();

        private readonly int _index;

        public Layer(int index)
        {
            _index = index;
        }

        public int Index
        {
            get
            {
                return _index;
            }
        }

        public static Layer DefaultAt(int layer)
        {
            // For example, DefaultAt(5) returns s_layer[5], while DefaultAt(32) or DefaultAt(-1)
            // builds a new Layer; it still equals any other Layer with the same index.
            if (layer >= s_layer.Length || layer <= -1)
            {
                return new Layer(layer);
            }

            return s_layer[layer];
        }

        public static implicit operator int(Layer layer)
        {
            return layer.Index;
        }

        public static bool operator ==(Layer x, Layer y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(Layer x, Layer y)
        {
            return !x.Equals(y);
        }

        public override string ToString()
        {
            return string.Format("Layer (Index = {0})", Index);
        }

        public override int GetHashCode()
        {
            // The index itself serves as the hash, so equal layers hash equally.
            return _index;
        }

        public override bool Equals(object obj)
        {
            return obj != null
                && obj.GetType() == GetType()
                && Equals((Layer)obj);
        }

        public bool Equals(Layer other)
        {
            return _index == other._index;
        }

        public int CompareTo(Layer other)
        {
            return Index.CompareTo(other.Index);
        }
    }
}
