/*
 * Represents one matrix source on the consumer side and holds the parameters the provider reports
 * under it, keyed by parameter number. AddOrUpdate creates a Parameter the first time a number
 * appears and marks the source dirty, then always passes the Glow element to that parameter. A
 * directory request for this source is sent only while no parameter is known.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ember.Dtd.Glow;
using Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands;
using Lanrotor.Protocol.Framework;
using Lanrotor.Protocol.Framework.Gadgets.Model;
using PFX = Lanrotor.Protocol.Framework.Routing;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
{
    internal sealed class Source : PFX.Source
    {
        private readonly Matrix _matrix;
        private readonly Dictionary<Int32, Parameter> _parameters = new Dictionary<Int32, Parameter>();

        public Source(Matrix matrix, Int32 index)
            : base(index, (_ => new Label(matrix, _, String.Empty)))
        {
            _matrix = matrix;
        }

        public void AddOrUpdate(Ember.Dtd.Glow.Parameter parameter, IMessageQueue queue)
        {
            var number = parameter.Number;
            Parameter existing;
            if (!_parameters.TryGetValue(number, out existing))
            {
                _parameters[number] = existing = new Parameter(this, parameter, _matrix.SubscriptionManager);
                IsDirty = true;
            }

            existing.Accept(parameter, queue, EntityAcceptContext.Default);
        }

        protected override PFX.Matrix Matrix
        {
            get { return _matrix; }
        }

        public override IEnumerable<IParameter> Parameters
        {
            get { return _parameters.Values; }
        }

        protected override void RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
        {
            if (_parameters.Count == 0)
            {
                // The request uses the path the matrix computes for this source, so once any
                // parameter has arrived no further directory requests are sent.
                queue.Enqueue(new GetDirectory(_matrix.GetPathFor(this), Property.All));
            }
        }
    }
}
