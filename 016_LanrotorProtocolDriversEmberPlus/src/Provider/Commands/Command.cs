/*
 * Runs a consumer request against the device model of a bound protocol and writes any reply to the
 * consumer stream. The static ExecuteAsync hands a typed command to its binding's protocol. The
 * sealed override then builds a device-model request whose callback resolves the command's
 * identifier in the model, fills a CommandContext, and dispatches to the Visit overloads.
 * Subclasses override only the overloads they need and append Glow elements to the context.
 * Appended elements are wrapped in a Root, encoded and written, and writes to a disposed consumer
 * are dropped.
 */
using System.Linq;
using Ember.Dtd.Glow;
using Lanrotor.Common;
using Lanrotor.Common.Io;
using Lanrotor.Common.Logging;
using Lanrotor.Protocol.Drivers.EmberPlus.Transport;
using Lanrotor.Protocol.Drivers.Extensions;
using Lanrotor.Protocol.Framework.Binding;

namespace Lanrotor.Protocol.Drivers.EmberPlus.Provider.Commands
{
    internal abstract class Command
    {
        /// <summary>
        /// Entry point used by the traverser: the command runs on the protocol taken from the
        /// binding passed here, not from the one given to its constructor.
        /// </summary>
        public static void ExecuteAsync<T>(Command<T> command, IdentifierBinding<T> binding)
        {
            command.ExecuteAsync(binding.Protocol);
        }

        protected abstract void ExecuteAsync(IProtocol protocol);
    }

    internal abstract class Command<T> : Command, IEntityVisitor<CommandContext, Lanrotor.Common.Unit>
    {
        /// <summary>
        /// Only the binding's identifier number is kept; it becomes the leading path element of
        /// replies when the binding is not a single node.
        /// </summary>
        private readonly int _binding;
        private readonly ObjectIdentifier _identifier;
        private readonly CodecStream _consumer;
        /// <summary>
        /// When true, the identifier already starts with the binding number, so replies use it
        /// unchanged instead of prefixing _binding.
        /// </summary>
        private readonly bool _isSingleNodeBinding;

        protected Command(
            CodecStream consumer,
            IdentifierBinding<T> binding,
            ObjectIdentifier identifier)
        {
            _consumer = consumer;
            _binding = binding.Identifier.Number;
            _identifier = identifier;
            _isSingleNodeBinding = binding.IsVisibleAsSingleNode;
        }

        /// <summary>
        /// All Visit overloads are empty by default, so a command that does not override the one
        /// matching the resolved entity appends nothing and produces no reply.
        /// </summary>
        protected virtual void Visit(IDeviceModel model, CommandContext context)
        { }

        protected virtual void Visit(INode entity, CommandContext context)
        { }

        protected virtual void Visit(IMatrixNode entity, CommandContext context)
        { }

        protected virtual void Visit(IFunction entity, CommandContext context)
        { }

        protected virtual void Visit(IParameter entity, CommandContext context)
        { }

        protected sealed override void ExecuteAsync(IProtocol protocol)
        {
            // The callback receives the model, the message queue, a logger and the request
            // context; the subscription context is empty, so no structure changes are followed.
            DeviceModelRequest.Create(_consumer, SubscriptionContext.Empty, (model, queue, logger, context) =>
             {
                 CommandContext commandContext = null;
                // Visit the root of the model and assign the root as the parent
                // Note: There is no need to subsscribe to model structure changes
                if (_identifier.IsEmpty)
                 {
                     // With an empty identifier the whole model is visited, and the client-visible
                     // base path is just the binding number, for example binding 3 gives [3].
                     commandContext = new CommandContext
                     {
                         BasePath = ObjectIdentifier.Empty,
                         BasePathWithBinding = new ObjectIdentifier(new[] { _binding }),
                         Logger = logger,
                         Model = model,
                         Queue = queue,
                         RequestContext = context,
                         Tail = ObjectIdentifier.Empty
                     };

                     Visit(model, commandContext);
                 }
                 else
                 {
                     var countMatched = 0;
                     // The lookup walks down from the root along the identifier, and its predicate
                     // is false for matrix nodes, so it does not descend past one; countMatched
                     // reports how many identifier elements were consumed.
                     var entity = context.Lookup.LookupWhile(model.Root, _identifier, (e, _) => e.GetEntityType() != EntityType.MatrixNode, out countMatched);

                     if (entity == null)
                     {
                         // An identifier that resolves to nothing gets no reply at all.
                         return;
                     }

                     // Only the matched prefix becomes the base path; unmatched elements go to
                     // Tail below.
                     var identifier = _identifier.Head(countMatched);
                     var bindingIdentifier = default(int[]);

                     if (_isSingleNodeBinding)
                     {
                         bindingIdentifier = identifier.AsArray;
                     }
                     else
                     {
                         // Prefixes the binding number, for example binding 5 and matched [1, 2]
                         // give [5, 1, 2].
                         bindingIdentifier = new int[1 + identifier.Count];
                         System.Array.Copy(identifier.AsArray, 0, bindingIdentifier, 1, identifier.Count);
                         bindingIdentifier[0] = _binding;
                     }

                     // Create the empty GetDirectory response. This response must not be send if the GetDirectory request targets a node subtree 
                     if (_isSingleNodeBinding
                         && _identifier.Count == 1)
                     {
                         // The model-level visit here uses empty base paths, and its result goes
                         // out as a separate reply before the entity-level visit below.
                         commandContext = new CommandContext
                         {
                             BasePath = ObjectIdentifier.Empty,
                             BasePathWithBinding = ObjectIdentifier.Empty,
                             Logger = logger,
                             Model = model,
                             Queue = queue,
                             RequestContext = context,
                             Tail = ObjectIdentifier.Empty
                         };

                         Visit(model, commandContext);

                         // Ignore the case where the GetDirectory visitor do not append any results
                         if (commandContext.HasResult)
                         {
                             // Written right away because commandContext is replaced next, which
                             // would discard these elements.
                             Encoding.Encode(Root.Create(commandContext.Result), Write);
                         }
                     }

                     // Tail holds the unmatched remainder, for example identifier [4, 7, 2] with
                     // countMatched 2 gives Tail [2]; a full match gives Empty.
                     commandContext = new CommandContext
                     {
                         BasePath = identifier,
                         BasePathWithBinding = new ObjectIdentifier(bindingIdentifier),
                         Logger = logger,
                         Model = model,
                         Queue = queue,
                         RequestContext = context,
                         Tail = countMatched < _identifier.Count ? _identifier.Tail(_identifier.Count - countMatched) : ObjectIdentifier.Empty
                     };

                     // Double dispatch: Accept calls one of the explicit interface Visit methods,
                     // which forward to the protected overload for the entity's type.
                     entity.Accept(this, commandContext);
                 }

                 // Ignore the case where the GetDirectory visitor do not append any results
                 if (commandContext.HasResult)
                 {
                     // commandContext is set in both branches by now, because the only path that
                     // leaves it null returns early.
                     Encoding.Encode(Root.Create(commandContext.Result), Write);
                 }
             }).ApplyAsync(protocol);
        }

        /// <summary>
        /// A disposed consumer means the client has gone, so the exception is swallowed and the
        /// output dropped instead of failing the request callback.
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

        /// <summary>
        /// The visitor's return value carries nothing; each explicit implementation forwards to the
        /// protected overload and returns Unit.Ignore.
        /// </summary>
        Unit IEntityVisitor<CommandContext, Unit>.Visit(IParameter entity, CommandContext state)
        {
            Visit(entity, state);
            return Unit.Ignore;
        }

        Unit IEntityVisitor<CommandContext, Unit>.Visit(IFunction entity, CommandContext state)
        {
            Visit(entity, state);
            return Unit.Ignore;
        }

        Unit IEntityVisitor<CommandContext, Unit>.Visit(IMatrixNode entity, CommandContext state)
        {
            Visit(entity, state);
            return Unit.Ignore;
        }

        Unit IEntityVisitor<CommandContext, Unit>.Visit(INode entity, CommandContext state)
        {
            Visit(entity, state);
            return Unit.Ignore;
        }
    }

    /// <summary>
    /// Per-visit state: BasePath is the matched identifier, BasePathWithBinding the same path as
    /// the client addresses it, and Tail the part left past the resolved entity.
    /// </summary>
    internal sealed class CommandContext
    {
        public ObjectIdentifier BasePath { get; set; }

        public ObjectIdentifier BasePathWithBinding { get; set; }

        public ObjectIdentifier Tail { get; set; }

        public IDeviceModel Model { get; set; }

        public IMessageQueue Queue { get; set; }

        public ILogWriter Logger { get; set; }

        public DeviceModelRequestContext RequestContext { get; set; }

        public System.Collections.Generic.IEnumerable<Ember.Dtd.Glow.Element> Result
        {
            get { return _result; }
        }

        public bool HasResult
        {
            get { return _result.Count > 0; }
        }

        /// <summary>
        /// Null elements are skipped; the return value is the number actually added, 0 or 1.
        /// </summary>
        public int Append(Ember.Dtd.Glow.Element result)
        {
            if (result != null)
            {
                _result.Add(result);
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// Returns how many elements were added, measured as the growth of the list; a null
        /// sequence makes AddRange throw.
        /// </summary>
        public int Append(System.Collections.Generic.IEnumerable<Ember.Dtd.Glow.Element> result)
        {
            var count = _result.Count;
            _result.AddRange(result);
            return _result.Count - count;
        }

        private readonly System.Collections.Generic.List<Ember.Dtd.Glow.Element> _result = new System.Collections.Generic.List<Ember.Dtd.Glow.Element>();
    }
}
