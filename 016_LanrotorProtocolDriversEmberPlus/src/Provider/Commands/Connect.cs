/*
 * Applies the connection changes carried by a Glow matrix to the matrix node that the command's
 * identifier resolves to. The Glow connection entries are converted to connection operations once,
 * at construction, and the matrix Visit override requests them through the request's message
 * queue. Nothing is appended to the context, so the base command encodes no reply.
 */
using Ember.Dtd.Glow;
using Ember.Dtd.Glow.Utility;
using Lanrotor.Common.Extensions;
using Lanrotor.Protocol.Drivers.EmberPlus.Transform;
using Lanrotor.Protocol.Framework.Binding;
using System.Collections.Generic;
using System.Linq;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Provider.Commands
{
    using Connection = Ember.Dtd.Glow.Connection;

    internal sealed class Connect<T> : Command<T>
    {
        public Connect(
            Ember.Dtd.Glow.Matrix glow,
            CodecStream consumer,
            IdentifierBinding<T> binding,
            ObjectIdentifier identifier)
            : base(consumer, binding, identifier)
        {
            // ToArray runs the lazy iterator once, here, so later visits reuse the same
            // operations.
            _operations = TransformOperations(glow.Connections)
                .ToArray();
        }

        protected override void Visit(IMatrixNode entity, CommandContext context)
        {
            // Skips the request when no entry produced an operation, for example when every entry
            // lacked a target.
            if (_operations.IsNullOrEmpty())
            {
                return;
            }

            entity.Matrix.RequestConnect(context.Queue, _operations, ConnectionOperationContext.Default);
        }

        /// <summary>
        /// Entries without a target are skipped, and a missing operation takes the enum's default
        /// value. Only Absolute, Connect and Disconnect produce an operation. Absolute with null
        /// sources becomes an empty source list, while Connect and Disconnect pass Sources through
        /// as they are.
        /// </summary>
        private IEnumerable<ConnectionOperation> TransformOperations(Connection[] connections)
        {
            if (connections == null)
            {
                yield break;
            }

            foreach (var connection in connections)
            {
                if (connection.Target.HasValue)
                {
                    var operation = connection.Operation.GetValueOrDefault();
                    var target = connection.Target.Value;

                    if (operation == Ember.Dtd.Glow.ConnectionOperation.Absolute)
                    {
                        if (connection.Sources == null)
                        {
                            yield return new ConnectionOperation(target, System.Linq.Enumerable.Empty<int>(), ConnectionOperationType.Absolute);
                        }
                        else
                        {
                            yield return new ConnectionOperation(target, connection.Sources, ConnectionOperationType.Absolute);
                        }
                    }
                    else if (operation == Ember.Dtd.Glow.ConnectionOperation.Connect)
                    {
                        yield return new ConnectionOperation(target, connection.Sources, ConnectionOperationType.Connect);
                    }
                    else if (operation == Ember.Dtd.Glow.ConnectionOperation.Disconnect)
                    {
                        yield return new ConnectionOperation(target, connection.Sources, ConnectionOperationType.Disconnect);
                    }
                }
            }
        }

        private readonly ConnectionOperation[] _operations;
    }
}
