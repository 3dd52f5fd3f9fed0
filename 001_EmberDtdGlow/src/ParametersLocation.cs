/*
 * Says where parameters are found, either at a base path or as an inline number, with Kind
 * choosing which of the two applies.
 */
using Ember.Ber;
using Ember.Ber.Extensions;
using Ember.Dtd.Glow.Extensions;

namespace Ember.Dtd.Glow {
    public enum ParametersLocationKind {
        BasePath,
        Inline
    }

    public struct ParametersLocation : IEncodable {
        public ParametersLocation(int[] basePath)
            : this() {
            Kind = ParametersLocationKind.BasePath;
            BasePath = basePath;
        }

        public ParametersLocation(long inline)
            : this() {
            Kind = ParametersLocationKind.Inline;
            // The long argument is narrowed to int by a cast.
            Inline = (int)inline;
        }

        public ParametersLocationKind Kind { get; }

        public int[] BasePath { get; }

        public int? Inline { get; }

        void IEncodable.Encode(Encoder output, Tag outerTag) {
            // The BasePath kind writes the path array, and any other kind writes Inline directly
            // under outerTag without a container; a default struct counts as BasePath with a null
            // path.
            switch (Kind) {
            case ParametersLocationKind.BasePath:
                output.Write(outerTag, BasePath);
                break;
            default:
                output.Write(outerTag, Inline);
                break;
            }
        }
    }
}
