/*
 * A Signal whose type is fixed to Source; Type is sealed so no subclass can report another type.
 */
using System;

namespace Lanrotor.Protocol.Drivers
{
    public abstract class Source : Signal
    {
        protected Source(int index, Func<Signal, Label> labelFactory)
            : base(index, labelFactory)
        {
        }

        public sealed override SignalType Type
        {
            get { return SignalType.Source; }
        }
    }
}
