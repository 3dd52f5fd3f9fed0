/*
 * Walks a decoded Glow tree received from a consumer and turns each command, matrix connection
 * set, parameter value and transaction boundary into a provider command run on the matching
 * binding's protocol. The first element of a path selects the binding. TryGetBinding also requires
 * that protocol to be online and, in single-node mode, the binding to be visible as a single node.
 * GetDirectory on the root is answered directly from the bindings, and other commands on the root
 * are ignored. Every command created shares the one consumer stream for its replies.
 */
using Ember.Dtd.Glow;
using Ember.Dtd.Glow.Utility;
using Lanrotor.Common.Io;
using Lanrotor.Common.Io.Extensions;
using Lanrotor.Protocol.Drivers.EmberPlus.Provider.Commands;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;
using Lanrotor.Protocol.Drivers.Extensions;
using Lanrotor.Protocol.Framework.Binding;
using Command = Ember.Dtd.Glow.Command;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Provider
{
    using Matrix = Ember.Dtd.Glow.Matrix;
    using Parameter = Ember.Dtd.Glow.Parameter;

    internal sealed class Traverser<T> : Ember.Dtd.Glow.Utility.Traverser
    {
        /// <summary>
        /// Visits all elements of the specified root and encodes the accumulated output, in the search of commands or
        /// parameters. The output is written the specified <see cref="T:Lanrotor.Protocol.CodecStream"/>.
        /// </summary>
        /// <param name="root"> The root element to visit.</param>
        /// <param name="bindings"> The bindings to use.</param>
        /// <param name="consumer"> The stream the encoded data is written to.</param>
        /// <param name="cache"> The stream cache used for buffering.</param>
        public static void Do(
            Element root,
            IdentifierBindings<T> bindings,
            CodecStream consumer,
            StreamCache cache)
        {
            // Each walk gets its own instance, since the constructor is private.
            new Traverser<T>(bindings, consumer, cache).Walk(root);
        }

        private Traverser(
            IdentifierBindings<T> bindings,
            CodecStream consumer,
            StreamCache cache)
        {
            _bindings = bindings;
            _consumer = consumer;
            _cache = cache;
        }

        /// <summary>
        /// Transaction ends and beginnings both become a Transaction command, differing only in the
        /// property passed.
        /// </summary>
        protected override void EndTransaction(ElementWithChildren parent)
        {
            OnTransaction(parent, Property.LeaveTransaction);
        }

        protected override void BeginTransaction(ElementWithChildren parent)
        {
            OnTransaction(parent, Property.EnterTransaction);
        }

        /// <summary>
        /// Command types other than these four are ignored.
        /// </summary>
        protected override void Visit(ElementWithChildren parent, Command entity)
        {
            if (entity.Type == CommandType.GetDirectory)
            {
                OnGetDirectory(parent, entity);
            }
            else if (entity.Type == CommandType.Invoke)
            {
                OnInvoke(parent, entity);
            }
            else if (entity.Type == CommandType.Subscribe)
            {
                OnSubscribe(parent, entity);
            }
            else if (entity.Type == CommandType.Unsubscribe)
            {
                OnUnsubscribe(parent, entity);
            }
        }

        protected override void Visit(ElementWithChildren parent, Matrix entity)
        {
            var connections = entity.Connections;
            // A matrix with no path or no connection entries carries nothing to apply and is
            // skipped.
            if (entity.Path == null || connections == null || connections.Length == 0)
            {
                return;
            }

            IdentifierBinding<T> binding;
            ObjectIdentifier identifier;

            if (TryGetBinding(entity.Path, out binding, out identifier))
            {
                Commands.Command.ExecuteAsync<T>(new Connect<T>(entity, _consumer, binding, identifier), binding);
            }
        }

        protected override void Visit(ElementWithChildren parent, Parameter entity)
        {
            // Only parameters that carry both a path and a value lead to a SetParameter command.
            if (entity.Path == null || entity.Value == null)
            {
                return;
            }

            IdentifierBinding<T> binding;
            ObjectIdentifier identifier;

            if (TryGetBinding(entity.Path, out binding, out identifier))
            {
                Commands.Command.ExecuteAsync<T>(new SetParameter<T>(entity, _consumer, binding, identifier, _cache), binding);
            }
        }

        /// <summary>
        /// Expects a non-empty path. For example, with path [5, 1, 2] binding 5 is looked up;
        /// single-node mode keeps [5, 1, 2] as the identifier, and otherwise it becomes [1, 2].
        /// </summary>
        private bool TryGetBinding(
            int[] path,
            out IdentifierBinding<T> binding,
            out ObjectIdentifier identifier)
        {
            if (_bindings.TryGetBinding(path[0], out binding))
            {
                // A null or offline protocol makes the lookup fail, so requests for it are
                // dropped.
                if (binding.Protocol?.IsOnline() == true)
                {
                    if (_bindings.IsSingleNodeBinding)
                    {
                        if (binding.IsVisibleAsSingleNode)
                        {
                            identifier = new ObjectIdentifier(path);
                            return true;
                        }
                    }
                    else
                    {
                        identifier = new ObjectIdentifier(path, 1, path.Length - 1);
                        return true;
                    }
                }
            }

            // Every failure path ends here, which also assigns the out parameter the compiler
            // requires.
            identifier = ObjectIdentifier.Empty;
            return false;
        }

        /// <summary>
        /// Same handling as in Command: output for a disposed consumer is dropped.
        /// </summary>
        private void Write(byte[] buffer, int offset, int length)
        {
            try
            {
                _consumer.Write(new StreamBuffer(buffer, offset, length));
            }
            catch (System.ObjectDisposedException)
            {
                return;
            }
        }

        private void EncodeAndWrite(ElementCollection root)
        {
            Encoding.Encode(root, Write);
        }

        /// <summary>
        /// The root is a missing parent or a parent with a null or empty path.
        /// </summary>
        private bool IsRootElement(ElementWithChildren parent)
        {
            return parent == null || parent.Path == null || parent.Path.Length == 0;
        }

        private readonly IdentifierBindings<T> _bindings;
        private readonly CodecStream _consumer;
        private readonly StreamCache _cache;

        private void OnGetDirectory(
            ElementWithChildren parent,
            Command command)
        {
            // A root GetDirectory is answered synchronously from the bindings with all properties,
            // without touching any protocol.
            if (IsRootElement(parent))
            {
                // Respond with all the root elements (nodes, commands, parameters, qualified matrix and qualified functions)
                EncodeAndWrite(Transform.IdentifierBinding.Create<T>(_bindings, Property.All));
                return;
            }

            IdentifierBinding<T> binding;
            ObjectIdentifier identifier;

            // The online check repeats the one inside TryGetBinding.
            if (TryGetBinding(parent.Path, out binding, out identifier)
                && binding.Protocol.IsOnline())
            {
                Commands.Command.ExecuteAsync<T>(new GetDirectory<T>(command, _consumer, binding, identifier, _cache), binding);
            }
        }

        private void OnSubscribe(
            ElementWithChildren parent,
            Command command)
        {
            // Subscribe, Unsubscribe and Invoke on the root have no binding to target and are
            // ignored.
            if (IsRootElement(parent))
            {
                return;
            }

            IdentifierBinding<T> binding;
            ObjectIdentifier identifier;

            if (TryGetBinding(parent.Path, out binding, out identifier))
            {
                Commands.Command.ExecuteAsync<T>(new Subscribe<T>(command, _consumer, binding, identifier), binding);
            }
        }

        private void OnUnsubscribe(
            ElementWithChildren parent,
            Command command)
        {
            if (IsRootElement(parent))
            {
                return;
            }

            IdentifierBinding<T> binding;
            ObjectIdentifier identifier;

            if (TryGetBinding(parent.Path, out binding, out identifier))
            {
                Commands.Command.ExecuteAsync<T>(new Unsubscribe<T>(command, _consumer, binding, identifier), binding);
            }
        }

        private void OnInvoke(
            ElementWithChildren parent,
            Command command)
        {
            if (IsRootElement(parent))
            {
                return;
            }

            IdentifierBinding<T> binding;
            ObjectIdentifier identifier;

            if (TryGetBinding(parent.Path, out binding, out identifier))
            {
                Commands.Command.ExecuteAsync<T>(new Invoke<T>(command, _consumer, binding, identifier), binding);
            }
        }

        /// <summary>
        /// Unlike the command handlers, there is no root check here; the binding lookup on the
        /// parent's path alone decides.
        /// </summary>
        private void OnTransaction(ElementWithChildren parent, Property property)
        {
            IdentifierBinding<T> binding;
            ObjectIdentifier identifier;

            if (TryGetBinding(parent.Path, out binding, out identifier))
            {
                Commands.Command.ExecuteAsync<T>(new Transaction<T>(property, _consumer, binding, identifier), binding);
            }
        }
    }
}
