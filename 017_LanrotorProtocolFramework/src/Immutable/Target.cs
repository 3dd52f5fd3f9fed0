/*
 * An immutable copy of a matrix target signal. It keeps the signal's index, dirty flag and list of
 * connected source indices, plus a frozen Label only when the source label is dirty. It also keeps
 * immutable copies of only the dirty parameters, under the given parent. Setting the dirty state
 * throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Immutable
{
    internal sealed class Target: Drivers.Target
    {
        private readonly int[]        _sources;
        private readonly bool         _isDirty;
        private readonly INode        _parent;
        private readonly IParameter[] _parameters;

        public Target(INode parent, Drivers.Target signal)
            : base(signal.Index, _ => signal.Label?.IsDirty ?? false ? new Label(_, signal.Label) : null)
        {
            this._isDirty    = signal.IsDirty;
            this._parent     = parent;
            // The connected source indices are kept as the array that AsArray returns, and Sources
            // returns that array.
            this._sources    = signal.Sources.AsArray();
            // Clean parameters are left out. Each copy gets this target as its parent, and since
            // IsMutable returns false, the check in Entity<T> passes.
            this._parameters = signal.Parameters
                                     .Where(parameter => parameter.IsDirty)
                                     .Select(parameter => new Parameter(this, parameter))
                                     .ToArray();
        }

        public override IEnumerable<int>        Sources    => this._sources;
        protected override  INode               Parent     => this._parent;
        public override     IEnumerable<IParameter> Parameters => this._parameters;

        public override bool IsMutable => false;

        protected override bool OnGetDirtyState() => this._isDirty;

        protected override void OnSetDirtyState(bool state)
            => throw new InvalidOperationException("IsDirty must not be modified.");
    }
}
