/*
 * Represents one matrix target on the consumer side. It holds the parameters reported under it,
 * keyed by parameter number, and the numbers of the sources currently connected to it. Parameters
 * are created on first sight and then updated by every later element, as in Source. Each
 * connection message replaces the source list and marks it dirty. A directory request for this
 * target is sent only while no parameter is known.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ember.Dtd.Glow;
using Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands;
using Lanrotor.Protocol.Framework;
using Lanrotor.Protocol.Framework.Gadgets.Model;
using PFX = Lanrotor.Protocol.Framework.Routing;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
{
    internal sealed class Target : PFX.Target
    {
        /// <summary>
        /// A shared empty array, so that Sources is never null.
        /// </summary>
        private static readonly Int32[] s_emptySourceList = new Int32[0];
        private readonly Matrix _matrix;
        private Int32[] _sources;
        private readonly Dictionary<Int32, Parameter> _parameters = new Dictionary<Int32, Parameter>();

        public Target(Matrix matrix, Int32 index)
            : base(index, (_ => new Label(matrix, _, String.Empty)))
        {
            _matrix = matrix;
            _sources = s_emptySourceList;
        }

        public void AddOrUpdate(Ember.Dtd.Glow.Parameter parameter, IMessageQueue queue)
        {
            var number = parameter.Number;
            Parameter existing;
            if (!_parameters.TryGetValue(number, out existing))
            {
                _parameters[number] = existing = new Parameter(this, parameter, _matrix.SubscriptionManager);
                // The target is marked dirty only when a new parameter appears, not when an
                // existing one is updated.
                IsDirty = true;
            }

            existing.Accept(parameter, queue, EntityAcceptContext.Default);
        }

        public void Accept(Ember.Dtd.Glow.Connection state)
        {
            // The list is replaced, not merged: after {1, 2}, a connection carrying {3} leaves
            // {3}, and a connection with null sources leaves an empty list.
            _sources = state.Sources ?? s_emptySourceList;
            MarkSourcesDirty();
        }

        protected override PFX.Matrix Matrix
        {
            get { return _matrix; }
        }

        public override IEnumerable<Int32> Sources
        {
            get { return _sources; }
        }

        public override IEnumerable<IParameter> Parameters
        {
            get { return _parameters.Values; }
        }

        protected override void RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
        {
            if (_parameters.Count == 0)
            {
                var path = _matrix.GetPathFor(this);
                // The single path for this target is wrapped in an array and passed to the
                // GetDirectory overload that takes a list of paths.
                var command = new GetDirectory(new[] { path }, Property.All);
                queue.Enqueue(command);
            }
        }
    }
}
