/*
 * A Signal whose type is fixed to Target. It adds Sources, an abstract set of integers that
 * subclasses must supply.
 */
using System;
using System.Collections.Generic;

namespace Lanrotor.Protocol.Drivers
{
    public abstract class Target : Signal
    {
        protected Target(int index, Func<Signal, Label> labelFactory)
            : base(index, labelFactory)
        {
        }

        public sealed override SignalType Type
        {
            get { return SignalType.Target; }
        }

        public abstract IEnumerable<int> Sources { get; }
    }
}
