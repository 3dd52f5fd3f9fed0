/*
 * Describes a connection as a target, the sources joined to it, the requested operation and the
 * resulting disposition, each of them optional. Encoding writes these fields in that order inside
 * a Connection container.
 */
using Ember.Ber;
using Ember.Ber.Extensions;
using Ember.Dtd.Glow.Extensions;

namespace Ember.Dtd.Glow {
    public enum ConnectionDisposition {
        Tally,
        Modified,
        Pending,
        Locked
    }

    public enum ConnectionOperation {
        Absolute,
        Connect,
        Disconnect
    }

    public sealed class Connection : IEncodable {
        public int? Target { get; set; }

        public int[] Sources { get; set; }

        public ConnectionOperation? Operation { get; set; }

        public ConnectionDisposition? Disposition { get; set; }

        void IEncodable.Encode(Encoder output, Tag outerTag) {
            output.WriteEnterContainer(outerTag, Tags.Type.Connection);
            // A null Target is passed on as null; otherwise its int value is written.
            output.Write(
                Tags.Connection.Target,
                this.Target == null ? null : this.Target.GetValueOrDefault()
            );
            output.Write(Tags.Connection.Sources, Sources);
            output.Write(Tags.Connection.Operation, Operation);
            output.Write(Tags.Connection.Disposition, Disposition);
            output.WriteLeaveContainer();
        }
    }
}
