/*
 * An immutable description of a matrix: layer, type, address mode, target and source counts, an
 * optional description and an identifier. Matrix uses the identifier when it is valid and
 * otherwise derives one from the layer index. UpdateMatrixProperties lets only the counts,
 * description and identifier differ.
 */
namespace Lanrotor.Protocol.Drivers
{
    public sealed class MatrixProperties
    {
        public MatrixProperties(Layer layer, MatrixType type, MatrixAddressMode mode, int targetCount, int sourceCount, string description = null)
        {
            this.Layer = layer;
            this.Type = type;
            this.AddressMode = mode;
            this.TargetCount = targetCount;
            this.SourceCount = sourceCount;
            this.Description = description;
            // Without an explicit identifier, Identifier.Invalid makes Matrix derive one from the
            // layer index.
            this.Identifier = Identifier.Invalid;
        }

        public MatrixProperties(Identifier identifier, Layer layer, MatrixType type, MatrixAddressMode mode, int targetCount, int sourceCount, string description = null)
        {
            this.Layer = layer;
            this.Type = type;
            this.AddressMode = mode;
            this.TargetCount = targetCount;
            this.SourceCount = sourceCount;
            this.Description = description;
            this.Identifier = identifier;
        }

        public Layer Layer
        {
            get;
        }

        public MatrixType Type
        {
            get;
        }

        public MatrixAddressMode AddressMode
        {
            get;
        }

        public int TargetCount
        {
            get;
        }

        public int SourceCount
        {
            get;
        }

        public string Description
        {
            get;
        }

        public Identifier Identifier
        {
            get;
        }
    }
}
