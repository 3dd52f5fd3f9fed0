/*
 * Represents one crosspoint of a routing matrix, between a source and a target, and holds the
 * Ember+ parameters reported beneath it, keyed by parameter number. AddOrUpdate creates a
 * Parameter the first time a number is seen and marks the connection dirty. It then passes every
 * glow parameter to that Parameter's Accept together with the queue. RequestGetDirectory asks the
 * device for this connection's children only while none have arrived yet.
 */
using System;
using System.Collections.Generic;
using Ember.Dtd.Glow;

using Lanrotor.Protocol.Framework;
using Lanrotor.Protocol.Framework.Routing;
using Lanrotor.Protocol.Framework.Gadgets.Model;
using Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Commands;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
{
    internal sealed class Connection : Lanrotor.Protocol.Framework.Routing.Connection
    {
        private readonly Matrix _matrix;
        private readonly Dictionary<Int32, Parameter> _parameters = new Dictionary<Int32, Parameter>();

        public Connection(Matrix matrix, Int32 source, Int32 target) : base(source, target)
        {
            _matrix = matrix;
        }

        #region Public Methods

        /// <summary>
        /// A repeated number reuses the stored Parameter, so later messages update it instead of
        /// replacing it; only a new number sets IsDirty.
        /// </summary>
        public void AddOrUpdate(Ember.Dtd.Glow.Parameter parameter, IMessageQueue queue)
        {
            Int32 identifer = parameter.Number;

            Parameter existing = null;

            if (_parameters.TryGetValue(identifer, out existing) == false)
            {
                _parameters[identifer] = existing = new Parameter(this, parameter, _matrix.SubscriptionManager);

                IsDirty = true;
            }

            // Runs for new and existing entries alike, so a freshly created Parameter also takes
            // in the fields of the glow parameter it was built from.
            existing.Accept(parameter, queue, EntityAcceptContext.Default);
        }
        #region IConnection Members

        public override IEnumerable<IParameter> Parameters
        {
            get {
                return _parameters.Values;
            }
        }
        #endregion

        #endregion
        #region Connection Members

        protected override Lanrotor.Protocol.Framework.Routing.Matrix Matrix
        {
            get {
                return _matrix;
            }
        }
        protected override void RequestGetDirectory(IMessageQueue queue, GetDirectoryContext context)
        {
            // Once any parameter has been received, no further GetDirectory is sent for this
            // connection. The request uses the path the matrix computes for this connection and
            // asks for all properties.
            if (_parameters.Count == 0) {
                queue.Enqueue(
                    new GetDirectory(
                        path: _matrix.GetPathFor(this),
                        flags: Property.All
                    )
                );
            }
        }

        #endregion
    } // End of Class Connection
} // End of Namespace Lanrotor.Protocol.Drivers.EmberPlus.Consumer.Model
