/*
 * Pairs a base path with a description and encodes both in a Label container, base path first.
 */
using Ember.Ber;
using Ember.Dtd.Glow.Extensions;

namespace Ember.Dtd.Glow {
    public sealed class Label : IEncodable {
        public int[] BasePath { get; set; }

        public string Description { get; set; }

        void IEncodable.Encode(Encoder output, Tag outerTag) {
            output.WriteEnterContainer(outerTag, Tags.Type.Label);
            output.Write(Tags.Label.BasePath, BasePath);
            output.Write(Tags.Label.Description, Description);
            output.WriteLeaveContainer();
        }
    }
}
