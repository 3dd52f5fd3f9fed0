/*
 * Keeps the bindings of table protocols whose key is a string, and gives each key name a numeric
 * Identifier so a binding can be found by name or by number. The base class builds each binding
 * through CreateBinding and then calls OnAddBinding or OnRemoveBinding on the dispatcher, where
 * the two lookup dictionaries and the identifier cache are kept in step. In single-node mode one
 * stored binding is flagged IsVisibleAsSingleNode, and the flag moves to another binding when its
 * holder is removed.
 */
using System.Collections.Generic;
using System.Linq;
using Lanrotor.Common.Extensions;
using Lanrotor.Common.Threading;
using Lanrotor.Common.Types;
using Lanrotor.Protocol.Drivers;

namespace Lanrotor.Protocol.Framework.Binding
{
    /// <summary>
    /// Represents a collection of <see cref="IdentifierBinding{TContext}"/> objects.
    /// </summary>
    /// <typeparam name="TContext">Type of the optional private data of a binding.</typeparam>
    public sealed class IdentifierBindings<TContext> : ProtocolBindings<IdentifierBinding<TContext>, TContext>
    {
        private bool _isSingleNodeBinding;

        /// <summary>
        /// Name-to-Identifier cache that hands out numbers; an entry is dropped when its binding is
        /// removed.
        /// </summary>
        private readonly Dictionary<string, Identifier> _identifierCache =
            new Dictionary<string, Identifier>();

        private readonly Dictionary<string, IdentifierBinding<TContext>> _identifierToBinding =
            new Dictionary<string, IdentifierBinding<TContext>>();

        private readonly Dictionary<int, IdentifierBinding<TContext>> _numberToBinding =
            new Dictionary<int, IdentifierBinding<TContext>>();

        public IdentifierBindings(
            bool synchronizeProtocolEvents,
            IAgent dispatcher,
            ProtocolTable table,
            System.Action<IdentifierBinding<TContext>> bindingInitializer = null
        )
            : base(synchronizeProtocolEvents, dispatcher, table, new[] { VariantType.String }, bindingInitializer)
        {
        }

        /// <summary>
        ///     Gets the value indicating whether the binding is bound to a single node.
        /// </summary>
        public bool IsSingleNodeBinding
        {
            get { return _isSingleNodeBinding; }
            set
            {
                if (value != _isSingleNodeBinding)
                {
                    // Setting true flags only the first binding the dictionary enumerates, and
                    // setting false clears the flag on all of them. Bindings added later are
                    // flagged by OnAddBinding.
                    lock (_numberToBinding)
                    {
                        _isSingleNodeBinding = value;
                        if (_numberToBinding.Any())
                        {
                            if (_isSingleNodeBinding)
                            {
                                _numberToBinding.First().Value.IsVisibleAsSingleNode = true;
                            }
                            else
                            {
                                _numberToBinding.Values.ForEach(binding => binding.IsVisibleAsSingleNode = false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up by Identifier.Number. Like the name overload, it must run on the dispatcher
        /// thread and before disposal, or the base assertions fail.
        /// </summary>
        public bool TryGetBinding(int number, out IdentifierBinding<TContext> binding)
        {
            AssertIsWithinDispatchter();
            AssertNotDisposed();
            return _numberToBinding.TryGetValue(number, out binding);
        }

        public bool TryGetBinding(string name, out IdentifierBinding<TContext> binding)
        {
            AssertIsWithinDispatchter();
            AssertNotDisposed();
            return _identifierToBinding.TryGetValue(name, out binding);
        }

        protected override IdentifierBinding<TContext> CreateBinding(Variant value, IProtocol protocol)
        {
            // The key is always a string because the constructor admits only VariantType.String
            // keys. The context starts as default, and the base initializer may set it afterwards.
            var name = value.AsString();
            var identifier = GetIdentifier(name);
            return new IdentifierBinding<TContext>(identifier, protocol, default(TContext));
        }

        protected override void OnAddBinding(IdentifierBinding<TContext> binding)
        {
            // The first binding stored while single-node mode is on becomes the visible one.
            if (IsSingleNodeBinding && _numberToBinding.IsNullOrEmpty())
            {
                binding.IsVisibleAsSingleNode = true;
            }

            _identifierToBinding[binding.Identifier.Name] = binding;
            _numberToBinding[binding.Identifier.Number] = binding;
        }

        protected override void OnRemoveBinding(IdentifierBinding<TContext> binding)
        {
            _identifierToBinding.Remove(binding.Identifier.Name);
            _numberToBinding.Remove(binding.Identifier.Number);
            // If the removed binding was the visible one, the flag passes to whichever binding now
            // enumerates first. With no bindings left, no binding holds it.
            if (IsSingleNodeBinding && binding.IsVisibleAsSingleNode && _numberToBinding.Any())
            {
                _numberToBinding.First().Value.IsVisibleAsSingleNode = true;
            }
            // Dropping the cache entry lets GetIdentifier reuse numbers: if the name with the
            // highest number is removed, the next new name gets that number again.
            _identifierCache.Remove(binding.Identifier.Name);
        }

        private Identifier GetIdentifier(string name)
        {
            Identifier identifier;
            // Numbering starts at 1 when the cache is empty.
            if (_identifierCache.IsNullOrEmpty())
            {
                identifier = new Identifier(1, name);
                _identifierCache[name] = identifier;
            }
            else if (!_identifierCache.TryGetValue(name, out identifier))
            {
                // A new name gets one more than the largest cached number, so with numbers 1 and 3
                // cached it gets 4. A name that is already cached keeps its number.
                var number = 1 + _identifierCache.Max(pair => pair.Value.Number);
                identifier = new Identifier(number, name);
                _identifierCache[name] = identifier;
            }

            return identifier;
        }
    }
}
