/*
 * An immutable copy of a matrix source signal. It keeps the signal's index and dirty flag, plus a
 * frozen Label only when the source label is dirty, and immutable copies of only the dirty
 * parameters, all under the given parent. Setting the dirty state throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Immutable
{
    internal sealed class Source: Drivers.Source
    {
        private readonly INode        _parent;
        private readonly IParameter[] _parameters;
        private readonly bool         _isDirty;

        public Source(INode parent, Drivers.Source signal)
            : base(signal.Index, _ => signal.Label?.IsDirty ?? false ? new Label(_, signal.Label) : null)
        {
            this._parent     = parent;
            this._isDirty    = signal.IsDirty;
            // Each Parameter copy gets this source as its parent, and IsMutable returns false, so
            // the immutability check in Entity<T> passes.
            this._parameters = signal.Parameters
                .Where(parameter => parameter.IsDirty)
                .Select(parameter => new Parameter(this, parameter))
                .ToArray();
        }

        public override bool IsMutable => false;

        public override IEnumerable<IParameter> Parameters => this._parameters;

        protected override INode Parent => this._parent;

        protected override bool OnGetDirtyState() => this._isDirty;

        protected override void OnSetDirtyState(bool state)
            => throw new InvalidOperationException("IsDirty must not be modified.");
    }
}
